/*
 * Builds phone lines from configurations and keeps PhoneLineContainer in step with their life
 * cycle. Each new line is hooked so that a new register adds it to the container and a
 * registration error removes it. Disposal detaches these handlers and closes the transports tied
 * to the line. A transport that connects on an endpoint used by a direct IP line is recorded in
 * the container, so that disposal can close it later. All dependencies are resolved once, in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SoftPhoneLineFactory : IPhoneLineFactory
    {
        private ISIPTransportLayer sipTransportLayer;

        private PhoneLineContainer lineContainer;

        private ISIPClientFactory sipClientFactory;

        private UAInstanceContainer uaContainer;

        private IServerTransportRemover _transportRemover;

        public SoftPhoneLineFactory(DependencyContainer container)
        {
            this.sipTransportLayer = container.Resolve<ISIPTransportLayer>();
            this.lineContainer = container.Resolve<PhoneLineContainer>();
            this.sipClientFactory = container.Resolve<ISIPClientFactory>();
            this.uaContainer = container.Resolve<UAInstanceContainer>();
            _transportRemover = container.Resolve<IServerTransportRemover>();
            this.sipTransportLayer.TransportConnected += new EventHandler<TransportInfo>(sipTransportLayer_TransportConnected);
        }

        void sipTransportLayer_TransportConnected(object sender, TransportInfo e)
        {

            // Stops at the first direct IP line, so a connection is recorded once even when
            // several direct IP lines share the endpoint.
            List<AbstractPhoneLine> phoneLines = this.lineContainer.GetPhoneLines(e.LocalEndPoint, e.Protocol);
            foreach (var line in phoneLines)
            {
                if (line.IsDirectIPLine)
                {
                    this.lineContainer.AddDirectIPTransport(e);
                    break;
                }
            }
        }

        public AbstractPhoneLine CreatePhoneLine(PhoneLineConfiguration config)
        {
            // The line is not put in the container here; that happens only when its first new
            // register event arrives.
            PhoneLine line = new PhoneLine(this.sipClientFactory.Create(config), this.uaContainer);
            line.RegistrationStateChanged += new EventHandler<RegistrationStateChangedArgs>(line_RegistrationStateChanged);
            line.NewRegister += new EventHandler(line_NewRegister);
            line.Disposed += new EventHandler(line_Disposed);
            return line;
        }


        public AbstractPhoneLine CreateDirectIPPhoneLine(DirectIPPhoneLineConfig config)
        {
            AbstractPhoneLine directIPPhoneLine = CreatePhoneLine(config);
            // Set after creation, on top of the plain line. The identifier accepts a request when
            // the request's local endpoint equals the line transport's local endpoint.
            directIPPhoneLine.IsDirectIPLine = true;
            directIPPhoneLine.SourceIdentifier = new DirectIPSourceIdentifier();
            return directIPPhoneLine;
        }

        private void line_NewRegister(object sender, EventArgs e)
        {
            var phoneLine = sender as AbstractPhoneLine;
            if (phoneLine == null)
            {
                return;
            }

            this.lineContainer.AddPhoneLine(phoneLine);
        }

        private void line_RegistrationStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            var phoneLine = sender as AbstractPhoneLine;
            if (phoneLine == null)
            {
                return;
            }

            // Only the two error states remove the line, and other states are ignored. A removed
            // line is added back on its next new register.
            if (e.State == RegState.RegistrationError || e.State == RegState.Error)
            {
                this.lineContainer.RemoveLine(phoneLine);
                return;
            }
        }

        private void line_Disposed(object sender, EventArgs e)
        {
            // Only PhoneLine instances, the type this factory creates, are cleaned up; any other
            // sender returns early.
            var phoneLine = sender as PhoneLine;
            if (phoneLine == null)
            {
                return;
            }
            // Detached first, so the factory keeps no handlers on a line that is already closed.
            phoneLine.RegistrationStateChanged -= new EventHandler<RegistrationStateChangedArgs>(line_RegistrationStateChanged);
            phoneLine.NewRegister -= new EventHandler(line_NewRegister);
            phoneLine.Disposed -= new EventHandler(line_Disposed);

            // Releases the registration transport record kept under the line's ID.
            this._transportRemover.RemoveRegisterTransportInfo(phoneLine.ID);

            // A line without transport info has no recorded connections to close.
            if (phoneLine.TransportInfo != null)
            {
                // Closes every connection recorded for this line's local endpoint and protocol. A
                // copy is walked, as a packet still arriving may record another connection.
                List<TransportInfo> transports = new List<TransportInfo>(this.lineContainer.GetTransports(phoneLine.TransportInfo));

                foreach (var transport in transports)
                {
                    this.sipTransportLayer.RemoveTransport(transport);
                }
            }
        }
    }
}
