using System;
using log4net;

namespace Shared.Classes
{
    /// <summary>
    /// Writes a log entry under the logger of a type.
    /// </summary>
    public static class LogHelper
    {
        public static void Error(Type type, string message, Exception ex = null)
        {
            LogManager.GetLogger(type).Error(message, ex);
        }

        public static void Warn(Type type, string message, Exception ex = null)
        {
            LogManager.GetLogger(type).Warn(message, ex);
        }

        public static void Info(Type type, string message)
        {
            LogManager.GetLogger(type).Info(message);
        }
    }
}
