/*
 * Code page choices with explicit, non-contiguous values. No member is zero, so default(CodePage)
 * matches none of them.
 */
namespace PosSmartDevices.Enum
{
    public enum CodePage
    {
        /// <summary>
        /// The first ten entries, Thai through VISCII, take small values from 23 to 51.
        /// </summary>
        CODEPAGE_THAI42 = 23,
         
        CODEPAGE_FARSI = 27,
       
        CODEPAGE_THAI14 = 31,
        
        CODEPAGE_THAI11 = 34,
  
        CODEPAGE_THAI18 = 35,
 
        CODEPAGE_THAI16 = 39,
 
        CODEPAGE_KHMER =42,
     
        CODEPAGE_TCVN = 49,
  
        CODEPAGE_TCVN_CAPTIAL = 50,

        CODEPAGE_VISCII = 51,

        /// <summary>
        /// CP entries carry the number in their names as their value, such as CP437 = 437 and CP866
        /// = 866.
        /// </summary>
        CODEPAGE_CP437 = 437,

        CODEPAGE_CP737 = 737, 
        CODEPAGE_CP775 = 775,
        CODEPAGE_CP850 = 850,
      
        CODEPAGE_CP852 = 852,
       
        CODEPAGE_CP855 = 855,
       
        CODEPAGE_CP857 = 857,
       
        CODEPAGE_CP858 = 858,
      
        CODEPAGE_CP860 = 860,
       
        CODEPAGE_CP862 = 862,
   
        CODEPAGE_CP863 = 863,

        CODEPAGE_CP864 = 864,
       
        CODEPAGE_CP865 = 865,
        
        CODEPAGE_CP866 =866,
       
        CODEPAGE_CP928 = 928,
    
        CODEPAGE_KATAKANA = 932,
      
        /// <summary>
        /// WPC entries likewise match their names, 1250 through 1258.
        /// </summary>
        CODEPAGE_WPC1250 = 1250,
        
        CODEPAGE_WPC1251 = 1251, 
        CODEPAGE_WPC1252 = 1252,
      
        CODEPAGE_WPC1253 = 1253,
       
        CODEPAGE_WPC1254 = 1254,
 
        CODEPAGE_WPC1255 = 1255,
       
        CODEPAGE_WPC1256 = 1256,

        CODEPAGE_WPC1257 = 1257,
  
        CODEPAGE_WPC1258 = 1258,
  
        /// <summary>
        /// LATIN9 is the only value above 1258.
        /// </summary>
        CODEPAGE_LATIN9 = 28605,
    }
}
