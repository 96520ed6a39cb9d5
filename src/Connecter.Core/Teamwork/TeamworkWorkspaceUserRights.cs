/*
 * ReadWrite is 3 and includes Read's bit 1, so a HasFlag(Read) check holds for both.
 */
using System;

namespace Connecter.Teamwork
{
    [Flags]
    public enum TeamworkWorkspaceUserRights
    {
        Read = 1 << 0,
        ReadWrite = (1 << 1) | Read,
    }
}
