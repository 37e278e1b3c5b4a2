// Stands in for Outlook: address entries, SMTP or Exchange (from the directory file), and MAPI objects.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    /// <summary>An address entry: SMTP, or an Exchange user, remote user or list of the directory file; also its recipients' PropertyAccessor.</summary>
    internal sealed class OutlookAddressEntry : AddressEntry, PropertyAccessor, ExchangeUser, ExchangeDistributionList
    {
        private readonly string _kind;

        /// <summary>kind: "user", "remote" (a remote user, a mail contact) or "list" for Exchange entries, null for SMTP ones.</summary>
        public OutlookAddressEntry(string name, string smtpAddress, string kind = null)
        {
            _kind = kind;
            Name = name.Length > 0 ? name : smtpAddress;
            PrimarySmtpAddress = Address = smtpAddress;
            if (kind != null)
            {
                string[] parts = (smtpAddress + "@corp").Split('@');
                string organization = parts[1].Split('.')[0];
                Address = "/o=" + char.ToUpperInvariant(organization[0]) + organization.Substring(1) + "/ou=Exchange Administrative Group/cn=Recipients/cn=" + parts[0];
            }
            // IDs here are the hex of the UTF-8 text of the entry type and address, not the
            // hex-encoded MAPI entry IDs that Outlook gives.
            ID = BitConverter.ToString(Encoding.UTF8.GetBytes(Type + ":" + (Address.Length > 0 ? Address.ToLowerInvariant() : "?" + name))).Replace("-", string.Empty);
        }

        internal bool IsUser => _kind == "user";
        internal bool IsList => _kind == "list";
        internal bool IsRemote => _kind == "remote";

        public string Address { get; }
        public OlAddressEntryUserType AddressEntryUserType => IsUser ? OlAddressEntryUserType.olExchangeUserAddressEntry
            : IsRemote ? OlAddressEntryUserType.olExchangeRemoteUserAddressEntry : IsList ? OlAddressEntryUserType.olExchangeDistributionListAddressEntry : OlAddressEntryUserType.olSmtpAddressEntry;
        public OlObjectClass Class => OlObjectClass.olAddressEntry;
        public OlDisplayType DisplayType => IsList ? OlDisplayType.olDistList : OlDisplayType.olUser;
        public string ID { get; }
        public string Name { get; }
        public string Type => _kind != null ? "EX" : "SMTP";
        public string PrimarySmtpAddress { get; }
        public ExchangeUser GetExchangeUser() => IsUser || IsRemote ? this : null;
        public ExchangeDistributionList GetExchangeDistributionList() => IsList ? this : null;

        /// <summary>For Exchange entries a new COM object answering IMAPIProp.GetProps.</summary>
        public object MAPIOBJECT => _kind == null ? null : ComWrapper.Wrap<object>(new MapiProp(this));

        /// <summary>PR_SMTP_ADDRESS of SMTP entries and Exchange users; a remote user's recipient row lacks it.</summary>
        public object GetProperty(string SchemaName) =>
            !IsList && !IsRemote && PrimarySmtpAddress.Length > 0 && SchemaName.Equals("http://schemas.microsoft.com/mapi/proptag/0x39FE001E", StringComparison.OrdinalIgnoreCase)
                ? PrimarySmtpAddress : throw new COMException("The property cannot be found: " + SchemaName, unchecked((int)0x8004010F));
    }

    /// <summary>The first methods of MAPI's IMAPIProp after IUnknown's.</summary>
    [ComImport, Guid("00020303-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMAPIProp
    {
        [PreserveSig]
        int GetLastError(int hResult, uint ulFlags, out IntPtr lppMAPIError);
        [PreserveSig]
        int SaveChanges(uint ulFlags);
        [PreserveSig]
        int GetProps(IntPtr lpPropTagArray, uint ulFlags, out uint lpcValues, out IntPtr lppPropArray);
    }

    /// <summary>An Exchange entry's MAPI object: PR_SMTP_ADDRESS_W (users, remote users), PR_EMS_AB_PROXY_ADDRESSES.</summary>
    [ComVisible(true)]
    public sealed class MapiProp : IMAPIProp
    {
        private readonly OutlookAddressEntry _entry;

        internal MapiProp(OutlookAddressEntry entry) { _entry = entry; }

        [DllImport("mapi32.dll")]
        private static extern int MAPIAllocateBuffer(uint cbSize, out IntPtr lppBuffer);

        public int GetLastError(int hResult, uint ulFlags, out IntPtr lppMAPIError)
        {
            lppMAPIError = IntPtr.Zero;
            return 0;
        }

        public int SaveChanges(uint ulFlags) => unchecked((int)0x80040102); // MAPI_E_NO_SUPPORT

        /// <summary>
        /// ulFlags is ignored here, and a null tag array, for which MAPI returns every property, is
        /// not handled.
        /// </summary>
        public int GetProps(IntPtr lpPropTagArray, uint ulFlags, out uint lpcValues, out IntPtr lppPropArray)
        {
            int count = Marshal.ReadInt32(lpPropTagArray);
            uint[] tags = Enumerable.Range(1, count).Select(i => (uint)Marshal.ReadInt32(lpPropTagArray, 4 * i)).ToArray();
            string[][] values = tags.Select(t => t == 0x39FE001F && !_entry.IsList ? new[] { _entry.PrimarySmtpAddress }
                : t == 0x800F101F ? new[] { "SMTP:" + _entry.PrimarySmtpAddress, "X500:" + _entry.Address } : null).ToArray();
            // One block: x64 SPropValues (24 bytes), then per value its string pointers and strings, 8-aligned.
            Func<string, int> stringSize = text => (2 * text.Length + 9) / 8 * 8;
            int size = 24 * count + values.Where(v => v != null).SelectMany(v => v).Sum(text => 8 + stringSize(text));
            IntPtr buffer;
            int result = MAPIAllocateBuffer((uint)size, out buffer);
            lpcValues = 0;
            lppPropArray = IntPtr.Zero;
            if (result != 0)
            {
                return result;
            }
            Marshal.Copy(new byte[size], 0, buffer, size);
            for (int i = 0, next = 24 * count; i < count; i++)
            {
                IntPtr value = buffer + 24 * i, pointers = buffer + next;
                if (values[i] == null)
                {
                    Marshal.WriteInt32(value, (int)(tags[i] & 0xFFFF0000 | 0x000A)); // PT_ERROR
                    Marshal.WriteInt32(value, 8, unchecked((int)0x8004010F)); // MAPI_E_NOT_FOUND
                    result = 0x00040380; // MAPI_W_ERRORS_RETURNED
                    continue;
                }
                Marshal.WriteInt32(value, (int)tags[i]);
                next += 8 * values[i].Length;
                for (int k = 0; k < values[i].Length; k++)
                {
                    Marshal.Copy(values[i][k].ToCharArray(), 0, buffer + next, values[i][k].Length);
                    Marshal.WriteIntPtr(pointers, 8 * k, buffer + next);
                    next += stringSize(values[i][k]);
                }
                if ((tags[i] & 0x1000) != 0) // multi-valued: count, then the pointer array
                {
                    Marshal.WriteInt32(value, 8, values[i].Length);
                    Marshal.WriteIntPtr(value, 16, pointers);
                }
                else
                {
                    Marshal.WriteIntPtr(value, 8, Marshal.ReadIntPtr(pointers));
                }
            }
            lpcValues = (uint)count;
            lppPropArray = buffer;
            return result;
        }
    }
}
