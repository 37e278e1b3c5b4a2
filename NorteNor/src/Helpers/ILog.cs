/*
 * Logging contract used by Controller: plain and formatted info, and fatal messages.
 */
using System;

namespace NorteNor.Helpers
{
    public interface ILog
    {
        void Info(string str);
        void Fatal(string str);
        void Fatal(string str, Exception ex);
        void InfoFormat(string frmt, params object[] args);
    }
}
