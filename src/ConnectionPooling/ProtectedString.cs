/*
 * Holds a sensitive string either in a SecureString or in a plain managed string, chosen once per
 * process by a static flag that every instance shares. The constructors fill whichever field the
 * mode selects, and IsNull, Length, Equals, GetHashCode and the two read-out methods branch on the
 * same flag. In secure mode each read copies the SecureString into an unmanaged BSTR, works on it
 * through pointers, and zeroes and frees it in cleanup code that also runs when an exception is
 * thrown. Tracing goes to TraceLog when its level is above zero.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;

namespace ConnectionPooling{
sealed class ProtectedString {
        /// <summary>
        /// Starts true and is reassigned only by the static constructor; if reading the setting
        /// throws, the message goes to the console and secure mode stays on.
        /// </summary>
        private static bool isSecure =  true;   
        /// <summary>
        /// Used only in secure mode; the string constructor leaves it null for null or empty input.
        /// </summary>
        internal SecureString secure;
  /// <summary>
  /// Used only in managed mode; the string constructor leaves it null for null or empty input, as
  /// in secure mode.
  /// </summary>
  internal string stringVal;

   static ProtectedString() {
       try
        {
            isSecure = MiviTra.Common.CommonSettings.EnableSecureString();
              
            if (TraceLog.EnableTrace > 0)
            {
                TraceLog.WriteLine(String.Format("EnableSecureString :- {0}", isSecure));
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    public ProtectedString(string value) {
         if(isSecure)
        {
         if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine(" CommonBriveNiaString :Creating SecureString to store secure information.");
                }
            // Null and empty input both end as a null field, so IsNull is true and Length is 0 for
            // either.
            if(string.IsNullOrEmpty(value))
            {
                this.secure = null;
            }
            else
            {
                this.secure = new SecureString();
            foreach(char c in value)
                {
                    secure.AppendChar(c);
                }
            }
        
        }
        else
        {
           if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine(" CommonBriveNiaString :Using managed string to store secure information.");
                }
            if(string.IsNullOrEmpty(value))
            {
                stringVal = null;

            }
            else
            {
                this.stringVal = value;
            }
        }
    }

    public bool IsNull()
    {
        if(isSecure)
        {
            return secure == null;
        }
        else
        {
            return stringVal == null;
        }
    }

    /// <summary>
    /// Unlike the string constructor, this one does not treat empty input as null: an empty builder
    /// gives a zero-length SecureString or an empty string, so IsNull returns false and Length
    /// returns 0. A null builder throws on ToString.
    /// </summary>
    public ProtectedString(StringBuilder value) {
        if(isSecure)
        {
            secure = new SecureString();
               if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine(" CommonBriveNiaString :Creating SecureString from stringbuilder.");
                }
            foreach(char c in value.ToString())
                {
                    secure.AppendChar(c);
                }
        }
        else
        {

            this.stringVal = value.ToString();
             if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine(" CommonBriveNiaString :Storing StringBuilder value in managed string object.");
                }
        }
    }

    public override bool Equals(Object obj) {
            ProtectedString that = obj as ProtectedString;
        if(isSecure)
        {
               if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine(" CommonBriveNiaString :Comparing secure strings.");
                }
             IntPtr bstr1 = IntPtr.Zero;
            IntPtr bstr2 = IntPtr.Zero;
            bool compareResult = true;    

       RuntimeHelpers.PrepareConstrainedRegions();
       try { 

            // Decides without reading contents where it can: a null or non-ProtectedString
            // argument, exactly one null SecureString, two null SecureStrings (equal), or
            // different lengths.
            if (that == null)
            {
             return false;   
            }
            else
            {
                if (that.secure == null && secure != null)
                {
                    return false;
                }
                else if (that.secure != null && secure == null)
                {
                    return false;
                }
                else if (that.secure == null)
                {
                    return true;
                }
                else if (that.secure.Length != secure.Length)
                {
                    return false;
                }
            }
            // The empty try with the allocation in finally keeps a thread abort from landing
            // between the BSTR allocation and its store into bstr1, so the outer finally always
            // sees a pointer it has to free.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {

                bstr1 = Marshal.SecureStringToBSTR(secure);
            }
            unsafe
            {
                char* secStr1 = (char*)bstr1.ToPointer();
                RuntimeHelpers.PrepareConstrainedRegions();
                try
                {
                }
                finally
                {
                    bstr2 = Marshal.SecureStringToBSTR(that.secure);
                }

                char* secStr2 = (char*)bstr2.ToPointer();
                // Lengths already match here, so both BSTRs reach their terminating zero at the
                // same step; for "abc" against "abd" the loop passes two equal characters and
                // returns false on the third.
                while (*secStr1!=0||*secStr2!=0)
                {
                    if (*secStr1 != *secStr2)
                    {
                        return false;                       
                    }
                    secStr1++;
                    secStr2++;
                }

            }

            // compareResult is only ever true, so reaching this line means every character
            // matched.
            return compareResult;

       }
            finally
            {
                // Runs on every return above, including the early ones, zeroing and freeing
                // whichever BSTRs were allocated; on those early returns both pointers are still
                // IntPtr.Zero and nothing is freed.
                if (bstr1 != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(bstr1);
                }
                
                if (bstr2 != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(bstr2);
                }
            }
        
        }
        else
        {
            if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine(" CommonBriveNiaString :Comparing managed strings.");
                }
            if(that == null) {
                return false;
            }
            // Object.Equals treats two nulls as equal, matching the secure branch.
            return Object.Equals(stringVal, that.stringVal);
        }
    }

    /// <summary>
    /// Reports 0 for a null value in either mode without reading the secret itself.
    /// </summary>
    public int Length()
    {
        if(isSecure)
        {
            if(secure == null)
            {
                return 0;
            }
            else
            {
                return secure.Length;
            }
        }
        else
        {
             if(stringVal == null)
            {
                return 0;
            }
            else
            {
                return stringVal.Length;
            }
        }
    }

    public override int GetHashCode()
    { 
    int hash = 0;
    if(isSecure)
    {
             if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine(" CommonBriveNiaString :Generating hashcode for secureStrings based on content.");
                }
            if (secure == null)
            {
                return 0;
            }
            IntPtr ptr=IntPtr.Zero;

         
         // The cleanup delegate runs whether or not the body throws, so the BSTR is zeroed and
         // freed on every path.
         RuntimeHelpers.ExecuteCodeWithGuaranteedCleanup((object obj) =>
                {             
                    RuntimeHelpers.PrepareConstrainedRegions();
                        try
                            {
                            }
                            finally
                            {
                                ptr = Marshal.SecureStringToBSTR(secure);
                            }
                             unsafe
                                {
                                    for (char* cptr = (char*)ptr.ToPointer(); *cptr != 0; ++cptr)
                                    {
                                        unchecked
                                        {
                                            // Sums per-character hashes with wraparound; the sum
                                            // ignores order, so "ab" and "ba" share a hash, while
                                            // equal values always get equal hashes as Equals
                                            // requires.
                                            hash += (*cptr).GetHashCode();
                                        }
                                    }
                                }
                },
                (object obj, bool exceptionThrown) =>
                {
                    if (ptr != IntPtr.Zero)
                        Marshal.ZeroFreeBSTR(ptr);
                },
                 null);

                 
        return hash;
    }
    else
    {

             if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine("CommonBriveNiaString :Get hashcode for managed string objects.");
                }
        return stringVal == null ? 0 : stringVal.GetHashCode();
    }

    }

    /// <summary>
    /// The characters are copied out through a List and an array that are wiped in finally, so only
    /// the returned bytes keep the secret. A null stored value yields an empty array in either mode.
    /// </summary>
    public Byte[] GetEncodedByteArray(Encoding encode)
    {
        if (IsNull())
        {
            return new byte[0];
        }
        if(isSecure)
        {
             if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine(" CommonBriveNiaString :Get encoded byte array from secureString.");
                }
          
         char[] charArray = null;
         byte[] encodedArr;
         List<char> genericCharList = new List<char>();
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {           
             IntPtr ptr=IntPtr.Zero;
              
             // Copies characters up to the BSTR's terminating zero into the list; the BSTR is
             // zeroed and freed before encoding starts.
             RuntimeHelpers.ExecuteCodeWithGuaranteedCleanup((object obj) =>
                {        
                  RuntimeHelpers.PrepareConstrainedRegions();
                        try
                            {
                            }
                            finally
                            {
                                ptr = Marshal.SecureStringToBSTR(secure);
                            }
                             unsafe
                                {
                                    for (char* cptr = (char*)ptr.ToPointer(); *cptr != 0; ++cptr)
                                    {
                                        genericCharList.Add(*cptr); 
                                    }
                                }
                },
                (object obj, bool exceptionThrown) =>
                {
                    if (ptr != IntPtr.Zero)
                        Marshal.ZeroFreeBSTR(ptr);
                },
                 null);
                                                 
            charArray = genericCharList.ToArray();
            
            encodedArr = encode.GetBytes(charArray);
        }
        finally
        {
           if(charArray != null)
           {
                 for(int cnt=0;cnt<charArray.Length;cnt++)
            {
                charArray[cnt]='\0';
            }
            charArray=null;
           }

           if(genericCharList != null)
           {
               genericCharList.Clear();
               genericCharList=null;
           }

        }

        return encodedArr;
    }
    else
    {
        if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine(" CommonBriveNiaString :Get encoded byte array from managed string.");
                }
        // IsNull was checked above, so stringVal is non-null here.
        return encode.GetBytes(stringVal);
    }
    }

    /// <summary>
    /// A null stored value yields an empty StringBuilder in either mode.
    /// </summary>
    public unsafe StringBuilder GetAsClearText()
    {
        if(isSecure)
        {
             if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine("CommonBriveNiaString: Convert securestring to clear text string.");
                }
        if (secure == null)
        {
            return new StringBuilder();
        }
        // A string of NUL characters of the right length is allocated and pinned so the secret can
        // be written into it in place and wiped afterwards; pinning keeps the garbage collector
        // from moving it between the copy and the wipe.
        int length = secure.Length;
        string clearText = new string('\0', length);
        
        GCHandle gch=new GCHandle();
    
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                 // Same empty-try pattern as in Equals: the pin is taken inside finally so the
                 // handle is stored before any abort, letting the outer finally test IsAllocated.
                 gch = GCHandle.Alloc(clearText, GCHandleType.Pinned);

            }
           
           IntPtr ptr = IntPtr.Zero; 
            RuntimeHelpers.ExecuteCodeWithGuaranteedCleanup((object obj) =>
                {        
                     RuntimeHelpers.PrepareConstrainedRegions();
                        try
                            {
                            }
                            finally
                            {
                                ptr = Marshal.SecureStringToBSTR(secure);
                            }
                               unsafe
                                {
                                 char* bstrChars = (char*)(void*)ptr;
                                 char* pinnedChars = (char*)(void*)gch.AddrOfPinnedObject();
                                 // Copies exactly secure.Length characters, read before the BSTR
                                 // was made, into the pinned string over its NUL placeholders.
                                 for (int i = 0; i < length; i++)
                                     pinnedChars[i] = bstrChars[i];
                             }
                },
                (object obj, bool exceptionThrown) =>
                {
                    if (ptr != IntPtr.Zero)
                        Marshal.ZeroFreeBSTR(ptr);
                },
                 null);

            
            // The StringBuilder takes its own copy of the characters here, before the finally
            // below overwrites clearText with zeros, so the caller gets the text while the pinned
            // string ends filled with NULs.
            return new StringBuilder(clearText);
        }
        finally
        {
            if (gch.IsAllocated)
            {

                unsafe
                 {
                     char* pinnedChars = (char*)(void*)gch.AddrOfPinnedObject();
                     for (int i = 0; i < length; i++)
                         pinnedChars[i] = '\0';
                 }
                gch.Free();
            }

        }
      
        }
        else
        {
            if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine("CommonBriveNiaString: return the managed string.");
                }
            // stringVal may be null here; a StringBuilder built from null is empty, matching the
            // secure branch's result for a null value.
            return new StringBuilder(stringVal);
        }

    }

}
}
