using System;
using System.Runtime.InteropServices;

namespace MAPIRaw
{
    /// <summary>
    /// The SMTP address reads on an address entry's MAPIOBJECT, through IMAPIProp::GetProps.
    /// </summary>
    public partial class CMapiRaw
    {
        [DllImport("mapi32.dll")]
        private static extern int MAPIFreeBuffer(IntPtr lpBuffer);

        private const uint MAPI_UNICODE = 0x80000000;
        private const uint PT_ERROR = 0x000A;
        private const uint PR_SMTP_ADDRESS_W = 0x39FE001F;
        private const uint PR_EMS_AB_PROXY_ADDRESSES = 0x800F101F;
        private const string SmtpProxyPrefix = "SMTP:";

        private static Guid IID_IMAPIProp = new Guid("00020303-0000-0000-C000-000000000046");

        // IMAPIProp::GetProps, the third method after IUnknown's.
        private unsafe delegate int GetPropsDelegate(IntPtr self, uint* lpPropTagArray, uint ulFlags, out uint lpcValues, out IntPtr lppPropArray);

        /// <summary>
        /// The SMTP address of an address entry's MAPIOBJECT, or string.Empty when it has none.
        /// </summary>
        public unsafe string GetRecipientSMTPAddress(object mapiObject)
        {
            byte* value;
            IntPtr buffer = GetProp(mapiObject, PR_SMTP_ADDRESS_W, out value);
            try
            {
                return value == null ? string.Empty : Marshal.PtrToStringUni(*(IntPtr*)(value + 8));
            }
            finally
            {
                MAPIFreeBuffer(buffer);
            }
        }

        /// <summary>
        /// The proxy address that begins with upper-case "SMTP:" (the primary one), without that
        /// prefix, or string.Empty.
        /// </summary>
        public unsafe string GetDistributionListSMTPAddress(object mapiObject)
        {
            byte* value;
            IntPtr buffer = GetProp(mapiObject, PR_EMS_AB_PROXY_ADDRESSES, out value);
            try
            {
                if (value != null)
                {
                    // SWStringArray: the count, then (8-byte aligned) the pointer to the strings.
                    uint count = *(uint*)(value + 8);
                    IntPtr* strings = *(IntPtr**)(value + 16);
                    for (int i = 0; i < count; i++)
                    {
                        string proxy = Marshal.PtrToStringUni(strings[i]);
                        if (proxy != null && proxy.StartsWith(SmtpProxyPrefix, StringComparison.Ordinal))
                        {
                            return proxy.Substring(SmtpProxyPrefix.Length);
                        }
                    }
                }
                return string.Empty;
            }
            finally
            {
                MAPIFreeBuffer(buffer);
            }
        }

        /// <summary>
        /// Calls IMAPIProp::GetProps for one tag. Returns the buffer to free with MAPIFreeBuffer;
        /// value points at the 24-byte SPropValue, or is null when the property came back as an
        /// error.
        /// </summary>
        private unsafe IntPtr GetProp(object mapiObject, uint tag, out byte* value)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(mapiObject);
            IntPtr mapiProp = IntPtr.Zero;
            try
            {
                Marshal.ThrowExceptionForHR(Marshal.QueryInterface(unknown, ref IID_IMAPIProp, out mapiProp));

                IntPtr vtable = Marshal.ReadIntPtr(mapiProp);
                var getProps = (GetPropsDelegate)Marshal.GetDelegateForFunctionPointer(Marshal.ReadIntPtr(vtable, 5 * IntPtr.Size), typeof(GetPropsDelegate));

                // SPropTagArray: the count, then the tags.
                uint* tags = stackalloc uint[2];
                tags[0] = 1;
                tags[1] = tag;

                uint count;
                IntPtr buffer;
                Marshal.ThrowExceptionForHR(getProps(mapiProp, tags, MAPI_UNICODE, out count, out buffer));

                value = (byte*)buffer;
                if ((*(uint*)value & 0xFFFF) == PT_ERROR)
                {
                    value = null;
                }
                return buffer;
            }
            finally
            {
                if (mapiProp != IntPtr.Zero)
                {
                    Marshal.Release(mapiProp);
                }
                Marshal.Release(unknown);
            }
        }
    }
}
