/*
 * Reports the calling method's name from stack frame 1; NoInlining keeps this method's own frame
 * at index 0.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace NORVELOR.BusinessLogic.Helpers
{
    public static class LogMetadata
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CurrentMethodName()
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);

            return sf.GetMethod().Name;
        }
    }
}
