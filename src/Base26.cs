/*
 * Converts between non-negative integers and fixed four-letter base-26 codes, where A is 0 and Z
 * is 25. LicenseHandler reads the payload length of each license chunk with getDecimalSize.
 */
using System;

namespace CamsFpHandler
{
    class Base26
    {

        static char[] toBase26 = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };

         public static String getBase26Size(int decimalValue)
         {
             // Digits fill from the right and unused places stay 'A', so 27 becomes "AABB". Values
             // above 456975 push k below zero and throw.
             char[] o = new char[4] {'A','A','A','A'};
             int k = 3;
             while (decimalValue > 0)
             {
                 o[k] = toBase26[decimalValue % 26];
                 decimalValue /= 26;
                 k--;
             }
             return new String(o);
         }

         public static int getDecimalSize(String base26Value)
         {
             char[] c = base26Value.ToCharArray();

             int number = 0, no = 0;
             for (int j = c.Length - 1; j >= 0; j--)
             {
                 // Reading right to left, "AABB" is 1 + 1*26 = 27. A character outside A to Z has
                 // index -1 and subtracts its place value.
                 int idof = Array.IndexOf(toBase26, c[j]);
                 int a = (int)Math.Pow(26, no);
                 number += a * idof;
                 no++;
             }
             return number;
         }
        
        
         
     }

 }
