using System;

namespace CI.Build.Builder
{
    public static class Platform
    {
        /// <summary>
        /// True in a 64-bit process, which sees a 32-bit program's registry keys under Wow6432Node.
        /// </summary>
        public static bool IsRunningIn64Bit()
        {
            return IntPtr.Size == 8;
        }
    }
}
