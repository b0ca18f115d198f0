/// <summary>
/// Plain record of one crew member's profile: identity, physical and contact details, hibernation
/// and awakening information, service history, hobbies, personal, medical and psychological notes,
/// commendations and a mugshot name, all held as strings or string arrays.
/// </summary>
public class CrewMemberData
{
    public string fullName;
    public string rank;
    public string role;
    public string serviceNumber;
    public string securityClearance;
    public string dateOfBirth;
    public string homeColony;
    public string bloodType;
    public string heightCm;
    public string weightKg;
    public string emergencyContact;

    public string awokenDate;
    public string timeInHibernation;
    public string[] reasonsForAwakening;
    public string[] serviceRecordEntries;

    public string[] hobbies;
    public string personalNotes;

    public string[] medicalNotes;
    public string psychProfile;
    public string[] commendations;

    public string mugshotName;
}
