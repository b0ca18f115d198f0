/*
 * Combinable bit flags: Normal is bit 0 and PipeView is bit 1.
 */
using System;

[Flags]
public enum TooltipVisibilityFlags
{
    Normal = 1 << 0,
    PipeView = 1 << 1,
}
