/*
 * Console harness for the fingerprint scanner library. Each method creates a
 * CamsFpScanner.CamsScanner, calls its capture, compare, merge or serial-number methods and prints
 * what they return. All methods are private and static.
 */
using System;

namespace CamsFpHandler
{
    class Class1
    {
        /// <summary>
        /// Captures three templates and prints two pairwise comparisons. It then merges all three
        /// into t4 and compares t4 with t3, compares a fifth capture with t4, and prints every
        /// template string. The numbered console lines mark each capture step.
        /// </summary>
        static void fun1()
        {
            CamsFpScanner.CamsScanner csc = new CamsFpScanner.CamsScanner();
            Console.WriteLine("1");
            CamsFpScanner.CamsFpTemplate t1 = csc.captureNewFingerprint();
            Console.WriteLine("2");
            CamsFpScanner.CamsFpTemplate t2 = csc.captureNewFingerprint();
            Console.WriteLine("3");
            CamsFpScanner.CamsFpTemplate t3 = csc.captureNewFingerprint();


            Console.WriteLine("t1-t2: " + csc.compareFingerprints(t1, t2));
            Console.WriteLine("t2-t3: " + csc.compareFingerprints(t2, t3));

            CamsFpScanner.CamsFpTemplate t4 = csc.mergeFingerprints(t1, t2, t3);

            Console.WriteLine("t3-t4: " + csc.compareFingerprints(t3, t4));

            Console.WriteLine("4");
            CamsFpScanner.CamsFpTemplate t5 = csc.captureNewFingerprint();

            Console.WriteLine("t4-t5: " + csc.compareFingerprints(t5, t4));

            
            Console.WriteLine("t1 : " + t1.fpTemplate);
            Console.WriteLine("t2 : " + t2.fpTemplate);
            Console.WriteLine("t3 : " + t3.fpTemplate);
            Console.WriteLine("t4 : " + t4.fpTemplate);
            Console.WriteLine("t5 : " + t5.fpTemplate);
        }

        /// <summary>
        /// Prints the serial number returned by a new scanner instance; fun4 does the same.
        /// </summary>
        static void fun2()
        {
            CamsFpScanner.CamsScanner csc = new CamsFpScanner.CamsScanner();
            Console.WriteLine(csc.getSerialNumber());   
        }

        /// <summary>
        /// Prints uppercase hex padded with zeros to eight digits: 15, 16 and 17 give 0000000F,
        /// 00000010 and 00000011.
        /// </summary>
        static void Main1(string[] args)
        {
            Console.WriteLine(string.Format("{0,8:X8}", 15));
            Console.WriteLine(string.Format("{0,8:X8}", 16));
            Console.WriteLine(string.Format("{0,8:X8}", 17));
        }

        static void fun3()
        {
            // Follows the same flow as fun1, but also calls getSerialNumber three times after the
            // first capture and once after the fifth. The serial values are stored but not
            // printed.
            CamsFpScanner.CamsScanner csc = new CamsFpScanner.CamsScanner();
            Console.WriteLine("1");
            CamsFpScanner.CamsFpTemplate t1 = csc.captureNewFingerprint();
            String t1Sr = csc.getSerialNumber();
            String t1Sr2 = csc.getSerialNumber();
            String t1Sr3 = csc.getSerialNumber();
            Console.WriteLine("2");
            CamsFpScanner.CamsFpTemplate t2 = csc.captureNewFingerprint();
            Console.WriteLine("3");
            CamsFpScanner.CamsFpTemplate t3 = csc.captureNewFingerprint();


            Console.WriteLine("t1-t2: " + csc.compareFingerprints(t1, t2));
            Console.WriteLine("t2-t3: " + csc.compareFingerprints(t2, t3));

            CamsFpScanner.CamsFpTemplate t4 = csc.mergeFingerprints(t1, t2, t3);
            Console.WriteLine("t3-t4: " + csc.compareFingerprints(t3, t4));

            Console.WriteLine("4");
            CamsFpScanner.CamsFpTemplate t5 = csc.captureNewFingerprint();

            Console.WriteLine("t4-t5: " + csc.compareFingerprints(t5, t4));

            String t6Sr = csc.getSerialNumber();

            Console.WriteLine("t1 : " + t1.fpTemplate);
            Console.WriteLine("t2 : " + t2.fpTemplate);
            Console.WriteLine("t3 : " + t3.fpTemplate);
            Console.WriteLine("t4 : " + t4.fpTemplate);
            Console.WriteLine("t5 : " + t5.fpTemplate);
        } 

            
        static void fun4()
        {
            CamsFpScanner.CamsScanner csc = new CamsFpScanner.CamsScanner();
            Console.WriteLine(csc.getSerialNumber());
        }

        
    }
}
