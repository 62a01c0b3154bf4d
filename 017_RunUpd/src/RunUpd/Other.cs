/*
 * Enums whose names and values match the Win32 CreateFile constants for creation disposition,
 * desired access and share mode; they are typed as uint, and [Flags] marks access and share values
 * as combinable.
 */
namespace RunUpd
{
    using System;

    internal enum FileCreationDisposition : uint
    {
        CREATE_ALWAYS = 2,
        CREATE_NEW = 1,
        OPEN_ALWAYS = 4,
        OPEN_EXISTING = 3,
        TRUNCATE_EXISTING = 5
    }

    [Flags]
    internal enum FileDesiredAccess : uint
    {
        GENERIC_ALL = 0x10000000,
        GENERIC_EXECUTE = 0x20000000,
        GENERIC_READ = 0x80000000,
        GENERIC_WRITE = 0x40000000
    }

    [Flags]
    internal enum FileShareMode : uint
    {
        FILE_SHARE_DELETE = 4,
        FILE_SHARE_READ = 1,
        FILE_SHARE_WRITE = 2,
        Zero = 0
    }
}
