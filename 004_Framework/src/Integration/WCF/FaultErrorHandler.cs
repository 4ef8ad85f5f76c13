/*
 * A WCF error handler that logs service exceptions, except UnauthorizedAccessException. It
 * replaces each fault sent to the client with a plain FaultException carrying a single message.
 */
using System;
using System.Linq;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using Common.Logging;

namespace Framework.Integration.WCF
{
    public class FaultErrorHandler : IErrorHandler
    {
        static readonly ILog LOG = LogManager.GetLogger(typeof(FaultErrorHandler) );
        #region IErrorHandler Members

        public bool HandleError(Exception ex)
        {
            // 忽略授权异常
            // 这是一个已知问题 http://support.microsoft.com/kb/948127
            if (!(ex is UnauthorizedAccessException))
            {
                if (LOG.IsErrorEnabled) LOG.Error( ex.GetType() , ex);
            }

            // Returning true tells WCF the error is handled, so the session and instance context
            // are not aborted.
            return true;
        }

        /// <summary>
        /// Unwraps inner exceptions until it reaches one whose type is exactly Exception or that
        /// has no inner exception. For an InvalidOperationException wrapping an IOException, the
        /// client sees the IOException's message, with no type or stack trace.
        /// </summary>
        public void ProvideFault(Exception ex, MessageVersion version, ref Message fault)
        {
            while( ex.GetType() != typeof ( Exception ) && ex.InnerException != null ) ex = ex.InnerException;

            // 创建错误
            FaultException securityFault = new FaultException( ex.Message );

            // Create the MessageFault from the FaultException
            MessageFault messageFault = securityFault.CreateMessageFault();

            // 创建 Fault 消息
            fault = Message.CreateMessage( version, messageFault, securityFault.Action );
        }

        #endregion
    }
  }
