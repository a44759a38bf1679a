/*
 * Keeps a single session ID in Windows Credential Manager through the CredentialManagement
 * library. It is stored as a generic, local-computer credential under the target
 * GENERAL.CREDENTIAL_NAME. Saving puts the ID in the password with a fixed user name, and reading
 * returns that password or null when nothing loads. Each call creates and disposes its own
 * Credential object, so no state is kept between calls.
 */
using CredentialManagement;
using System;
using SymeRio.Constants;

namespace SymeRio.Helpers
{
    internal class CredentialManagerHelper
    {
        internal static string? GetSessionId()
        {
            using (var cred = new Credential
            {
                Target = GENERAL.CREDENTIAL_NAME,
                Type = CredentialType.Generic,
                PersistanceType = PersistanceType.LocalComputer
            })
            {
                if (cred.Load())
                {
                    return cred.Password;
                }
                else
                {
                    return null;
                }
            }
        }

        internal static bool SaveSessionId(string sessionId)
        {
            bool isSuccessed = false;
            using (var cred = new Credential())
            {
                cred.Target = GENERAL.CREDENTIAL_NAME;
                cred.Username = "sessionId";
                cred.Password = sessionId;
                cred.Type = CredentialType.Generic;
                cred.PersistanceType = PersistanceType.LocalComputer;
                isSuccessed = cred.Save();
            }
            return isSuccessed;

        }

        internal static bool DeleteCredential()
        {
            bool isSuccessed = false;
            using (var cred = new Credential())
            {
                cred.Target = GENERAL.CREDENTIAL_NAME;

                // Deletion is attempted only after a successful load, so a missing entry returns
                // false.
                if (cred.Load())
                {
                    isSuccessed = cred.Delete();
                }
            }

            return isSuccessed;
        }
    }
}
