/*
 * A WebClient whose requests each get the timeout, in milliseconds, given at construction.
 */
using System;
using System.Net;

namespace ToolboxCommon {
    public class ToolboxWebClient : WebClient {
        int _timeout;
        public ToolboxWebClient( int timeoutMsecs ) {
            _timeout = timeoutMsecs;    
        }
        protected override WebRequest GetWebRequest( Uri uri ) {
            WebRequest w = base.GetWebRequest( uri );
            // Applied to every request the client creates, overriding the request's own default
            // timeout.
            w.Timeout = _timeout;
            return w;
        }
    }
}
