using System;








using System.Runtime.InteropServices;


namespace MAPIRaw
{ 
        public partial class CMapiRaw : IDisposable // needs to be class and not struct ,becauae its Dispose function a destructor for the native resources init in its constructor)
    {
        
 
        [DllImport("mapi32.dll")]
        private static extern unsafe int MAPIInitialize(byte* lpMapiInit);
 
        [DllImport("mapi32.dll")]
        private static extern void MAPIUninitialize();

        private bool _disposed;

        
 
        
 
        
        public enum AppointmentLabelColor
        {
            
            Phone_Call = 10 ,
            
            Anniversary = 9 ,
            
            Birthday = 8 ,
            
            Needs_Preparation = 7 ,
            
            Travel_Required = 6 ,
            
            Deadline = 5 ,
            
            Vacation = 4 ,
            
            Personal = 3 ,
            
            Business = 2 ,
            
            Important = 1 ,
            
            /// <summary>
            /// Zero means no label, and it is also the enum's default value.
            /// </summary>
            None = 0,
        }   
        
 // AppointmentLabelColor
        private void ReleaseMapi()
        {

            


            MAPIUninitialize();

        }



        public unsafe CMapiRaw()
        {
            
            
            // A null pointer requests MAPI's default initialization; each call must be matched by
            // exactly one MAPIUninitialize. A failure throws, so no instance is left to uninitialize.
            Marshal.ThrowExceptionForHR(MAPIInitialize(null));

        }


        
        
        
        // http://msdn.microsoft.com/en-us/library/fs2xkftw(v=vs.110).aspx
        protected virtual void Dispose(bool disposing)
        {
            // Only the public Dispose passes true, so MAPI is shut down on explicit disposal, once.
            if (disposing && !_disposed)
            {
                _disposed = true;

                MAPIUninitialize();
                
                
            }

        }


        public void Dispose()
        {
            Dispose(true);
            
            // MAPI is already uninitialized here, so finalization is skipped.
            GC.SuppressFinalize(this);
        }






    } //CMapiRaw
}
