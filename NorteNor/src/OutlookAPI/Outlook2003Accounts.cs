using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;

namespace NorteNor.OutlookAPI
{
    /// <summary>
    /// Reads the mail accounts of Outlook 2003's default profile from the registry, where Outlook
    /// 2003 keeps them; its object model does not list them.
    /// </summary>
    public class Outlook2003Accounts
    {
        private const string ProfilesKey = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
        private const string AccountsKey = "9375CFF0413111d3B88A00104B2A6676";

        /// <summary>
        /// Empty when there is no default profile or it holds no accounts.
        /// </summary>
        public static List<AccountEntity> GetAccountsFromRegistry()
        {
            var result = new List<AccountEntity>();
            using (RegistryKey profiles = Registry.CurrentUser.OpenSubKey(ProfilesKey))
            {
                string defaultProfile = profiles == null ? null : profiles.GetValue("DefaultProfile") as string;
                if (string.IsNullOrEmpty(defaultProfile))
                {
                    return result;
                }

                using (RegistryKey accounts = profiles.OpenSubKey(defaultProfile + "\\" + AccountsKey))
                {
                    if (accounts == null)
                    {
                        return result;
                    }

                    foreach (string name in accounts.GetSubKeyNames())
                    {
                        using (RegistryKey account = accounts.OpenSubKey(name))
                        {
                            string friendlyName = ReadString(account, "Account Name");
                            if (friendlyName != null)
                            {
                                result.Add(new AccountEntity(friendlyName, ReadString(account, "Email")));
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The values are REG_BINARY, UTF-16LE and zero-terminated.
        /// </summary>
        private static string ReadString(RegistryKey key, string valueName)
        {
            var bytes = key.GetValue(valueName) as byte[];
            return bytes == null ? null : Encoding.Unicode.GetString(bytes).TrimEnd('\0');
        }
    }
}
