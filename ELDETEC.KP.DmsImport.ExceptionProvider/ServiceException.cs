/*
 * Logs a given exception at error level through NLog and returns that same exception object, so a
 * call can sit inside a throw.
 */
using System;
using NLog;

namespace ELDETEC.KP.DmsImport.ExceptionProvider
{
    public static class ServiceException
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static Exception ProcessException(Exception ex)
        {
            return ProcessException(ex, "Exception");
        }

        public static Exception ProcessException(Exception ex, string message)
        {
            logger.ErrorException(message, ex);
            // Returns the instance unchanged, not wrapped, so its type is the same for the caller.
            return ex;
        }
    }
}
