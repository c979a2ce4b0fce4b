using System;
using System.IO;
using System.Threading;
using System.Linq;
using System.Security.Cryptography;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using Ixdalin.MosquittoAdmin.ConfigurationInterface;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.Proxies;
using Ixdalin.MosquittoAdmin.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
	public static class MqttBrokerUsers
	{
		/// <summary>
		/// Number of random bytes, and therefore the number of password characters.
		/// </summary>
		private const int USER_PASSWORD_LENGTH = 20;

		#region CreateMqttUser
		
		private class MqttBrokerAdminProxy : ServerCommunicationProxy
		{
			private const string MQTT_BROKER_ADMIN_WEB_ADDRESS = "https://localhost/mqttbroker/";
			private const string MQTT_BROKER_ADMIN_AUTHORIZATION_SCOPE = "calnotor-ixdalin-st-mqttbroker.web.configuration.rw";
			private const int MQTT_BROKER_ADMIN_TOKEN_VALIDITY = 1;

			public MqttBrokerAdminProxy(ILogging logger)
				: base(logger, new Uri(MQTT_BROKER_ADMIN_WEB_ADDRESS))
			{
			}

			protected override global::Ixdalin.CalnoTor.Utilities.Json.AuthorizationToken GetAuthorizationToken()
			{
				// Requests a token for the configuration scope, which the base proxy uses to
				// authorize its admin calls.
				return new global::Ixdalin.CalnoTor.Utilities.PlatformProxies.AuthorizationServiceProxy(null, S2SEnvironment.SnapSystemDataDirectory).GetAuthorizationToken(S2SEnvironment.ApplicationServiceName, MQTT_BROKER_ADMIN_TOKEN_VALIDITY, new string[] { MQTT_BROKER_ADMIN_AUTHORIZATION_SCOPE });
			}
		}

		/// <summary>
		/// Returns the password for userName. Throws ArgumentNullException when mqttCommunication
		/// is null.
		/// </summary>
		public static string AddUser(ILogging logger,
										IMqttCommunication mqttCommunication,
			                    		string mqttServer,
			                    		int mqttPort,
						bool bUseTls,
			                    		string userName,
			                    		string mqttTopic,
						bool includeSubTopics,
						bool readAccess,
			                    		bool writeAccess)
		{
			string result = null;

			if (mqttCommunication == null)
			{
				throw new ArgumentNullException("mqttCommunication");
			}

			//Since we are not able to read the password for a user from the broker we are 
			//reading it from a file that we create in 'userName'pwd.txt
			string passwordFile = Path.Combine(S2SEnvironment.DataDirectory, userName + "pwd.txt");

			//MQTT connection setup with client certificates fails with a "request to upgrade was denied"
			//in the broker log for unknown reason, so we just do not check this at the moment. Otherwise
			//we will add the same user to a new broker again and again...
			MqttCommunicationResult connectResult = MqttCommunicationResult.AuthorizationFailure;

			if (File.Exists(passwordFile))
			{
				if (logger != null)
				{
					logger.LogDebug("MqttBrokerUsers.AddUser File.Exists({0})", passwordFile);
				}
				// The file must hold valid Base64, otherwise FormatException propagates to the
				// caller.
				result = GetPasswordFromBytes(Convert.FromBase64String(File.ReadAllText(passwordFile)));
				// Retries every 5 seconds for as long as the check reports Failure, blocking the
				// calling thread without limit.
				do
				{
					connectResult = mqttCommunication.CheckMosquittoConnection(mqttServer, mqttPort, bUseTls, userName, result);
					if (MqttCommunicationResult.Failure == connectResult)
					{
						if (logger != null)
						{
							logger.LogWarning("CheckMosquittoConnection failure for user {0} retry in 5 seconds", userName);
						}
						Thread.Sleep(5000);
					}
				} while ((MqttCommunicationResult.Failure == connectResult));
			}

			// AuthorizationFailure stays set when there is no password file, and is also returned
			// when the broker rejects the stored password. In both cases a new password is written
			// and the broker user is recreated. Any other result returns the stored password
			// without touching the broker.
			if (MqttCommunicationResult.AuthorizationFailure == connectResult)
			{
				// The new password file is written before the broker user exists, so a later run
				// reads this password even if user creation is still retrying.
				result = CreatePassword(logger, passwordFile);
				CreateMqttUser(logger, userName, result, mqttTopic, includeSubTopics, readAccess, writeAccess);
			}
			return result;
		}

		private static string CreatePassword(ILogging logger, string passwordFile)
		{
			if (logger != null)
			{
				logger.LogDebug("MqttBrokerUsers.AddUser NOT File.Exists({0}), create a new one", passwordFile);
			}
			Byte[] b = new Byte[USER_PASSWORD_LENGTH];
			RandomNumberGenerator.Fill(b);

			string password = GetPasswordFromBytes(b);

			string base64passWordString = Convert.ToBase64String(b);
			// The raw bytes are stored as Base64, not the password text, so AddUser can rebuild
			// the identical password through GetPasswordFromBytes.
			File.WriteAllText(passwordFile, base64passWordString);

			return password;
		}

		private static void CreateMqttUser(ILogging logger, string userName, string password, string mqttTopic, bool includeSubTopics, bool readAccess, bool writeAccess)
		{
			using (MqttBrokerAdminProxy proxy = new MqttBrokerAdminProxy(logger))
			{
				bool userPasswordSet = false;
				proxy.Start();

				// Loops until a user with this name is listed by the broker. There is no retry
				// limit.
				do
				{
					if (!string.IsNullOrEmpty(proxy.ConnectionId))
					{
						int? registeredUserId = GetUserId(proxy, userName);
						if (registeredUserId.HasValue)
						{
							//the user was unable to connect pack, delete and create a new one
							ConfigurationResult lockResult = proxy.LockUser(proxy.ConnectionId, registeredUserId.Value);
							if (ConfigurationResult.Ok == lockResult)
							{
								//unfortunately we are not able to change existing user password. Therefore we delete the existing one
								ConfigurationResult deleteResult = proxy.DeleteUser(proxy.ConnectionId, registeredUserId.Value);
								if (ConfigurationResult.Ok == deleteResult)
								{
									//forcing to recreate the user with the new password
									registeredUserId = null;
									//fall through to the bottom of the code for the new creation
								}
								else
								{
									if (logger != null)
									{
										logger.LogWarning("MqttBrokerUsers.AddUser proxy.DeleteUser({0}, {1}) == {2}", proxy.ConnectionId, registeredUserId.Value, deleteResult);
									}
									Thread.Sleep(5000);
									continue;
								}
							}
							else
							{
								if (logger != null)
								{
									logger.LogDebug("MqttBrokerUsers.AddUser proxy.LockUser({0}, {1}) == {2} for user {3}", proxy.ConnectionId, registeredUserId.Value, lockResult, userName);
								}
								if (ConfigurationResult.UserHasActiveConnections == lockResult)
								{
									//Sometimes the "old" connection doesn't go away at the broker. Since we have
									//the same user/password credentials check in the broker to distinguish the 
									//different user instances we need to be able to unlock this forcedly 
									//to be able to list/remove it later.
									lockResult = proxy.UnlockUser(proxy.ConnectionId, registeredUserId.Value);
									if(logger != null)
									{
										logger.LogWarning("MqttBrokerUsers.AddUser proxy.UnlockUser({0}, {1}) == {2} for user {3}", proxy.ConnectionId, registeredUserId.Value, lockResult, userName);
									}
									Thread.Sleep(1000);
									// After the forced unlock the loop starts again so the lock,
									// and then the delete, can be retried.
									continue;
								}
								else
								{
									//Other kind of error wait for 5 seconds before trying again
									Thread.Sleep(5000);
									continue;
								}
							}
						}

						if (!registeredUserId.HasValue)
						{
							//The user was not properly registered before (e.g. because we are run for the very first)
							//Register the user to the broker including its credentials.
							if (logger != null)
							{
								logger.LogDebug("MqttBrokerUsers.AddUser !registeredUserId.HasValue");
							}
							ConfigurationResult addResult = proxy.AddUser(new UserConfiguration(null, userName, password, mqttTopic, includeSubTopics, readAccess, writeAccess));
							if ((ConfigurationResult.Ok) != addResult)
							{
								// the call to AddUser fails if the user already exists (i.e Result created)
								if (logger != null)
								{
									logger.LogWarning("MqttBrokerUsers.AddUser proxy.AddUser result = {0}", addResult);
								}
							}
						}

						//Checking for success after adding/locking the user
						registeredUserId = GetUserId(proxy, userName);
						userPasswordSet = registeredUserId.HasValue;
						if (logger != null)
						{
							logger.LogDebug("MqttBrokerUsers.AddUser userPasswordSet = {0}", userPasswordSet);
						}
						if (!userPasswordSet)
						{
							//Only waiting 5 seconds, because maybe an existing (locked) user was not unlocked
							//because we are running in our first or second retry and need another chance to unlock
							Thread.Sleep(5000);
						}
					}
					else
					{
						if (logger != null)
						{
							logger.LogWarning("CreateMqttUser for user {0}. Cannot connect to MqttAdmin retry in a few moments.....", userName);
						}
						Thread.Sleep(3000);
					}
				} while (!userPasswordSet);

				// Stop runs only after the loop has exited, that is, once the user has been found.
				proxy.Stop();
			}
		}

		#endregion

		private static string GetPasswordFromBytes(Byte[] bytes)
		{
			// Maps each byte onto printable ASCII 32..126, so every byte becomes exactly one
			// character (e.g. byte 200 -> 200 % 95 = 10 -> 42, '*'). The same stored bytes always
			// yield the same password.
			return System.Text.Encoding.ASCII.GetString(bytes.Select(b => (Byte)((b % 95) + 32)).ToArray());
		}

		private static int? GetUserId(MqttBrokerAdminProxy proxy, string userName)
		{
			int? registeredUserId = null;

			System.Collections.Generic.IList<int> existingUsers = proxy.GetUsers();
			if (existingUsers != null)
			{
				foreach (int actId in existingUsers)
				{
					UserConfiguration uc = proxy.GetUserConfiguration(actId);
					// The name is compared case-insensitively, and the first matching id wins.
					if ((uc != null) && System.String.Equals(uc.entityName, userName, System.StringComparison.OrdinalIgnoreCase))
					{
						registeredUserId = actId;
						break;
					}
				}
			}

			return registeredUserId;
		}
	}
}
