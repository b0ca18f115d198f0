/*
 * Checks whether a pipe can be placed. One helper tests the player's reach and the segment length
 * using squared distances. The other sphere-casts from a connection point toward a target point.
 */
using UnityEngine;

public static class CanPlacePipe
{
    const float angleLimit = 120;

    static CanPlacePipeResult CheckCommon(Vector3 from, Vector3 to, Vector3 playerPos, float interactDistance, float maxLength, float minLength)
    {
        // Comparing squared values avoids square roots. The reach bound is exclusive, so a point
        // exactly interactDistance away counts as out of range.
        if (Vector3.SqrMagnitude(playerPos - to) >= interactDistance * interactDistance)
            return new CanPlacePipeResult { canPlace = false, errorMessage = "Point out of range" };

        // A length is accepted when minLength ≤ length < maxLength. For example, with min 1 and
        // max 5, lengths from 1 up to just under 5 pass, and 5 itself fails as too long.
        var distanceBetween = Vector3.SqrMagnitude(from - to);
        
        if (distanceBetween < minLength*minLength)
            return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe segment too short" };

        if (distanceBetween >= maxLength*maxLength)
            return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe segment too long" };
        
        return new CanPlacePipeResult { canPlace = true };
    }

    // Check for obstructions along pipe path.
    // Returns empty array on success, obstruction points on failure.
    unsafe static RaycastHit[] castPath(ConnectionPoint* from, Vector3 to)
    {
        Vector3 fromPos = from->getPosition(PiperMain.p.game.world);
        var radius = Constants.pipeTypeRadii[from->pipeType];
        
        var dist = Vector3.Distance(fromPos, to);
        var direction = Vector3.Normalize(to - fromPos);

        // The cast radius is half of the pipe type's radius value, and only the normal collision
        // layer is tested.
        return Physics.SphereCastAll(origin:fromPos, radius*0.5f, direction, dist, Constants.LAYER_NORMAL_COLLISION);
    }
}
