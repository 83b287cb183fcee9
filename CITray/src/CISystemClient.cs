namespace CI.Tray
{
	using System;
	using System.Net.Sockets;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using CI.Tray.CISystem;

	/// <summary>
	/// The tray's connection to the CI service at the stored address. The first call signs in with
	/// the stored user name and password (ValidateUser); that call and every later one carry the
	/// session id the service handed back.
	/// </summary>
	public static class CISystemClient
	{
		private static readonly object syncRoot = new object();
		private static ChannelFactory<ICISystem> factory;
		private static ICISystem client;
		private static string session;

		public delegate void Operations(ICISystem client);

		/// <summary>
		/// Calls are made one at a time. Any failure drops the channel and is rethrown, except that
		/// the call is made once more, as the web's client does: after a socket error with a new
		/// connection, and after "Incorrect login" on a session the service no longer knows (e.g.
		/// after it restarted) with a new sign-in on the same connection.
		/// </summary>
		public static void CISystemServerCall(Operations operations)
		{
			lock (syncRoot)
			{
				for (int i = 0; ; i++)
				{
					bool hadSession = session != null;
					try
					{
						Call(operations);
						return;
					}
					catch (Exception exception)
					{
						bool socketError = false;
						for (Exception e = exception; e != null; e = e.InnerException)
							socketError |= e is SocketException;
						bool sessionRefused = exception is FaultException && exception.Message == "Incorrect login" && hadSession;
						if (!sessionRefused)
						{
							Close();
						}
						if (i > 0 || !(socketError || sessionRefused))
						{
							throw;
						}
						if (sessionRefused)
						{
							session = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Ends the session on the service (errors are ignored) and drops the channel, so the next
		/// call signs in anew with the stored address, user name and password.
		/// </summary>
		public static void Disconnect()
		{
			lock (syncRoot)
			{
				if (session != null)
				{
					try
					{
						Call(c => c.InvalidateSession());
					}
					catch
					{
					}
					session = null;
				}
				Close();
			}
		}

		private static void Call(Operations operations)
		{
			if (client == null)
			{
				factory = new ChannelFactory<ICISystem>("Default_ICISystem", new EndpointAddress(Properties.Settings.Default.url));
				client = factory.CreateChannel();
			}

			// Headers added in this scope go with every call made in it.
			using (new OperationContextScope((IContextChannel)client))
			{
				if (session == null)
				{
					OperationContext.Current.OutgoingMessageHeaders.Add(new MessageHeader<string>(Properties.Settings.Default.userName).GetUntypedHeader("userName", "CI"));
					OperationContext.Current.OutgoingMessageHeaders.Add(new MessageHeader<string>(Properties.Settings.Default.password).GetUntypedHeader("password", "CI"));
					session = client.ValidateUser();
				}
				OperationContext.Current.OutgoingMessageHeaders.Add(new MessageHeader<string>(session).GetUntypedHeader("session", "CI"));
				operations(client);
			}
		}

		private static void Close()
		{
			if (client != null)
			{
				((IClientChannel)client).Abort();
				factory.Abort();
				client = null;
				factory = null;
			}
		}
	}
}
