using System;
using Microsoft.Win32;
using NorteNor.TelretorApi;

namespace NorteNor.Bo
{
    /// <summary>
    /// The add-in's settings, kept under its own key in HKEY_CURRENT_USER. The password is never
    /// written there: it lives in memory only.
    /// </summary>
    public class PluginSettings
    {
        public const string RegistryKey = @"Software\NorteNor";

        private static class Names
        {
            public const string BaseUrl = "BaseUrl";
            public const string CompanyName = "CompanyName";
            public const string UserName = "UserName";
            public const string LastSelectedProject = "LastSelectedProject";
        }

        private string _baseUrl = ApiHelper.Constants.DefaultBaseUrl;
        private string _companyName = string.Empty;
        private string _userName = string.Empty;
        private string _password = string.Empty;
        private Guid _lastSelectedProject = Guid.Empty;

        #region Properties

        public string BaseUrl { get { return _baseUrl; } set { _baseUrl = value; } }

        public string CompanyName { get { return _companyName; } set { _companyName = value; } }

        /// <summary>
        /// The user's e-mail address.
        /// </summary>
        public string UserName { get { return _userName; } set { _userName = value; } }

        public string Password { get { return _password; } set { _password = value; } }

        public Guid LastSelectedProject { get { return _lastSelectedProject; } set { _lastSelectedProject = value; } }

        #endregion

        #region Public methods

        /// <summary>
        /// Values missing from the registry keep their defaults. Returns the exception met, or null.
        /// </summary>
        public Exception LoadFromRegistry()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKey))
                {
                    if (key != null)
                    {
                        _baseUrl = (string)key.GetValue(Names.BaseUrl, ApiHelper.Constants.DefaultBaseUrl);
                        _companyName = (string)key.GetValue(Names.CompanyName, string.Empty);
                        _userName = (string)key.GetValue(Names.UserName, string.Empty);
                        _lastSelectedProject = new Guid((string)key.GetValue(Names.LastSelectedProject, Guid.Empty.ToString()));
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Writes everything but the password. Returns the exception met, or null.
        /// </summary>
        public Exception SaveToRegistry()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey))
                {
                    key.SetValue(Names.BaseUrl, _baseUrl);
                    key.SetValue(Names.CompanyName, _companyName);
                    key.SetValue(Names.UserName, _userName);
                    key.SetValue(Names.LastSelectedProject, _lastSelectedProject.ToString());
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Writes only the last selected project. Returns the exception met, or null.
        /// </summary>
        public Exception SaveJustLastSelectedProject()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey))
                {
                    key.SetValue(Names.LastSelectedProject, _lastSelectedProject.ToString());
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Clears the credentials held in memory; the registry is left as it is.
        /// </summary>
        public void ClearCredentials()
        {
            _companyName = string.Empty;
            _userName = string.Empty;
            _password = string.Empty;
        }

        #endregion
    }
}
