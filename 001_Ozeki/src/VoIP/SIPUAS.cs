/*
 * User agent instance that handles OPTIONS and instant messages. The constructor builds both
 * managers from shared arguments, registers them in its own dependency container, and passes each
 * OPTIONS response to the instance info. Close removes that handler before the base cleanup runs.
 */
using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
	public class SIPUAS : UserAgentInstance
	{
		public IOptionsManager Options { get; private set; }
		public IInstantMessageManager InstantMessaging { get; private set; }

		public ISIPConfiguration Config { get; private set; }

		public SIPUAS(SIPUAInstanceInfo instanceInfo, ISIPConfiguration config, DependencyContainer container)
			: base(instanceInfo, config)
		{
			Config = config;
			var baseArgs = new SIPUAManagerBaseArgs(this, CSequencer, Logger, container);

			Options = new OptionsManager(baseArgs);
			OwnContainer.AddDependency<IOptionsReceiver>(() => Options, true);

			InstantMessaging = new InstantMessageManager(baseArgs);
			OwnContainer.AddDependency<IInstantMessageReceiver>(() => InstantMessaging, true);

			Options.ResponseReceived += Options_ResponseReceived;
		}

		public override bool Recognize(Request req)
		{
			// Never claims an incoming request.
			return false;
		}

		public override SIPAddress GetRequestURI(InternalDialInfo dialInfo)
		{
			// The dial info is ignored; every request goes to the instance's contact address.
			return InstanceInfo.Contact;
		}


		public override void Close()
		{
			LogManager.LogWithCode(Logger, 70038);
			Options.ResponseReceived -= Options_ResponseReceived;
			base.Close();
		}

		protected virtual void Options_ResponseReceived(object sender, OptionsResult e)
		{
			InstanceInfo.Update(e);
		}

		public override int GetHashCode()
		{
			return InstanceInfo.Transport.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var compareTo = obj as SIPUAS;
			if (compareTo == null) return false;
			// Identity depends on the transport alone, and an instance with no transport equals
			// nothing, not even itself.
			if (InstanceInfo.Transport == null) return false;
			if (compareTo.InstanceInfo.Transport == null) return false;

			if (!InstanceInfo.Transport.Equals(compareTo.InstanceInfo.Transport)) return false;
			return true;
		}
	}
}
