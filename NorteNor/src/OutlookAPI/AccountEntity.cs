namespace NorteNor.OutlookAPI
{
    /// <summary>
    /// An Outlook 2003 mail account: the name Outlook shows and its address.
    /// </summary>
    public class AccountEntity
    {
        public AccountEntity(string friendlyName, string email)
        {
            FriendlyName = friendlyName;
            Email = email;
        }

        public string FriendlyName { get; private set; }

        public string Email { get; private set; }
    }
}
