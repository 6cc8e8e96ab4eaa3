/*
 * Reads barcodes from a scanned image and sorts each decoded value into a BarcodeTyp by its
 * prefix. It also offers format checks for the same kinds of numbers. GetBarcodes runs the reader
 * once and uses the classified results to decide whether an eroded second pass is worth it. It
 * then returns the recognized values from both passes as Barcode objects. GetBarcodeTyp is the
 * shared classifier behind GetBarcodes and GetBarcode, while the Is… checks validate strings on
 * their own, and both Rezept checks end in checkEan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintasoft.Barcode;
using System.Drawing;
using Vintasoft.Barcode.BarcodeInfo;

namespace ScanDAL
{
    /// <summary>
    /// Holds one decoded value with its type, the reading angle and the pass it came from, and
    /// hosts the static reading and checking helpers.
    /// </summary>
    public class Barcode
    {
        public Barcode()
        {
        }

        /// <summary>
        /// Takes ownership of img, which is disposed before returning, so the caller must not use
        /// it afterwards. Values that GetBarcodeTyp cannot classify are dropped, so the list can be
        /// empty. An exception from the first read propagates, while one from the second read is
        /// swallowed.
        /// </summary>
        public static List<Barcode> GetBarcodes(Image img)
        {
            List<Barcode> res = new List<Barcode>();
            Vintasoft.Barcode.IBarcodeInfo[] blr;
            Vintasoft.Barcode.IBarcodeInfo[] blrRun2;

            Vintasoft.Barcode.BarcodeReader reader = new BarcodeReader();
            // The three symbologies are combined as flags, so other symbologies on the page are
            // not reported.
            Vintasoft.Barcode.BarcodeType types = new BarcodeType();
            types = types | BarcodeType.Code128;
            types = types | BarcodeType.DataMatrix;
            types = types | BarcodeType.QRCode;
            reader.Settings.ScanBarcodeTypes = types;
            reader.Settings.ScanDirection = ScanDirection.Horizontal | ScanDirection.Vertical | ScanDirection.Angle45and135;
            reader.Settings.ExpectedBarcodes = 3;
            reader.Settings.AutomaticRecognition = true;
            reader.Settings.ScanInterval = 5;
            reader.Settings.MinConfidence = 0;
            reader.Settings.TryTransmitGS1Value = false;
            reader.Settings.RemovePeas = true;
            reader.Settings.ThresholdMode = ThresholdMode.Bernsen;
            // The first pass runs without erosion, and the rerun below changes only Erode on this
            // same reader.
            reader.Settings.Erode = false;

            blr = reader.ReadBarcodes(img);

            string rerunPossibleResult;
            bool bNeedsRerun = false;
            // An empty first pass always triggers the eroded rerun.
            if (blr.Length == 0)
            {
                bNeedsRerun = true;
            }
            else
            {
                List<BarcodeTyp> foundList = new List<BarcodeTyp>();
                for (int i = 0; i < blr.Length; i++)
                {
                    // <FNC1> markers are stripped before classifying, the same way values are
                    // cleaned when results are built below.
                    BarcodeTyp? t = GetBarcodeTyp(blr[i].Value.Replace("<FNC1>", ""));
                    if (t.HasValue) foundList.Add(t.Value);
                }

                bool foundHERNAR = foundList.Any(n => n == BarcodeTyp.HERNAR);
                bool foundNAR = foundList.Any(n => n == BarcodeTyp.NAR);
                // Despite its name, this flag is set only by SGVignette results.
                bool foundSGVignetteOrSVNR = foundList.Any(n => n == BarcodeTyp.SGVignette);
                bool foundRezeptID = foundList.Any(n => n == BarcodeTyp.RezeptId);
                bool foundSVNR = foundList.Any(n => n == BarcodeTyp.SVNr);

                // A NAR or HERNAR code ends the search. Otherwise the rerun is skipped only when
                // both a RezeptId and an SGVignette were found. For example, a page yielding just
                // one RezeptId value, or only SVNr values, gets a second pass.
                if (foundHERNAR || foundNAR)
                {
                    bNeedsRerun = false;
                }
                else
                {
                    if (foundRezeptID && !foundSGVignetteOrSVNR) bNeedsRerun = true;
                    else
                    if (!foundRezeptID && foundSGVignetteOrSVNR) bNeedsRerun = true;
                    else
                    if (foundRezeptID && foundSGVignetteOrSVNR) bNeedsRerun = false;
                    else
                        bNeedsRerun = true;


                }
            }

            if (bNeedsRerun)
            {
                // Erosion is switched on for the second pass over the same image, and a failure
                // there is treated as having no second result.
                reader.Settings.Erode = true;
                try
                {
                    blrRun2 = reader.ReadBarcodes(img);
                }
                catch (Exception)
                {
                    blrRun2 = null;
                }
            }
            else
            {
                blrRun2 = null;
            }

            rerunPossibleResult = "0 gefunden";
            if (blr.Length != 0 || (blrRun2 != null && blrRun2.Length != 0))
            {
                rerunPossibleResult = "";
            }

            // First-pass values keep Erode false. A code read in both passes appears twice in the
            // list, once per pass.
            foreach (Vintasoft.Barcode.IBarcodeInfo b in blr)
            {
                string sCleanValue = b.Value.Replace("<FNC1>", "");
                BarcodeTyp? typ = GetBarcodeTyp(sCleanValue);
                if (typ != null)
                {
                    res.Add(new Barcode { Code = sCleanValue, Typ = typ.Value, Angle = b.Region.Angle });
                }
                rerunPossibleResult += b.BarcodeType.ToString() + " " + b.ReadingQuality.ToString() + " " + sCleanValue + "\r\n";
            }

            if (blrRun2 != null)
            {
                foreach (Vintasoft.Barcode.IBarcodeInfo b in blrRun2)
                {
                    string sCleanValue = b.Value.Replace("<FNC1>", "");
                    BarcodeTyp? typ = GetBarcodeTyp(sCleanValue);

                    if (typ != null)
                    {
                        // Second-pass values are marked Erode = true, so callers can tell which
                        // pass produced them.
                        res.Add(new Barcode { Code = sCleanValue, Typ = typ.Value, Erode = true, Angle = b.Region.Angle });
                    }
                    rerunPossibleResult += b.BarcodeType.ToString() + " " + b.ReadingQuality.ToString() + " " + sCleanValue + "\r\n";
                }
            }

            img.Dispose();
            return res;
        }

        static object _lock = new object();

        /// <summary>
        /// Checks the SVNr
        /// </summary>
        /// <param name="value">The social insurance number</param>
        public static bool IsSvnr(string value)
        {
            // Null or empty counts as valid. Otherwise exactly ten digits are required. Positions
            // 0-2 and 4-9 are weighted 3,7,9,5,8,4,2,1,6 and summed modulo 11, and the result must
            // equal the digit at position 3. Positions 4-9 are also read as day, month and
            // two-digit year.
            int pruefziffer = (-1);

            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            if (value.Length != 10)
            {
                return false;
            }

            char[] zeichenArray = value.ToCharArray();

            //alle Zeichen müssen Nummern sein
            if (!zeichenArray.All(n => char.IsNumber(n)))
            {
                return false;
            }

            int posW1 = Int32.Parse(zeichenArray[0].ToString());
            int posW2 = Int32.Parse(zeichenArray[1].ToString());
            int posW3 = Int32.Parse(zeichenArray[2].ToString());
            int posPZ = Int32.Parse(zeichenArray[3].ToString());
            int posD1 = Int32.Parse(zeichenArray[4].ToString());
            int posD2 = Int32.Parse(zeichenArray[5].ToString());
            int posM1 = Int32.Parse(zeichenArray[6].ToString());
            int posM2 = Int32.Parse(zeichenArray[7].ToString());
            int posJ1 = Int32.Parse(zeichenArray[8].ToString());
            int posJ2 = Int32.Parse(zeichenArray[9].ToString());

            int datum = Int32.Parse(string.Concat(zeichenArray[4].ToString(), zeichenArray[5].ToString()));
            int monat = Int32.Parse(string.Concat(zeichenArray[6].ToString(), zeichenArray[7].ToString()));
            int jahr = Int32.Parse(string.Concat(zeichenArray[8].ToString(), zeichenArray[9].ToString()));

            // For 1237010180 the sum is 1*3+2*7+3*9+0*5+1*8+0*4+1*2+8*1+0*6 = 62, and 62 % 11 = 7,
            // which matches the fourth digit 7. With day 01, month 01 and year 80, that value
            // passes. A remainder of 10 never equals a single digit, so such numbers always fail.
            pruefziffer = ((posW1 * 3) + (posW2 * 7) + (posW3 * 9) + (posD1 * 5) + (posD2 * 8) + (posM1 * 4) + (posM2 * 2) + (posJ1) + (posJ2 * 6)) % 11;
            // Months 13 to 15 are accepted as well as 1 to 12. Days are only bounded to 1-31 and
            // are not checked against the month.
            if (datum < 1 || datum > 31 || monat < 1 || monat > 15 || jahr < 0 || jahr > 99 || !pruefziffer.Equals(posPZ))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts exactly 13 digits starting with 2 whose last digit is a valid EAN-13 check
        /// digit. Any other input, including null, returns false.
        /// </summary>
        public static bool IsRezeptNummer(string sRezeptNummer)
        {
            if (string.IsNullOrEmpty(sRezeptNummer))
            {
                return false;
            }
            if (sRezeptNummer.StartsWith("2"))
            {
                if (sRezeptNummer.Length == 13)
                {
                    if (sRezeptNummer.All(n => char.IsNumber(n)))
                    {
                        return checkEan(sRezeptNummer);
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Like IsRezeptNummer, but it also rejects three fixed prefixes and any value whose
        /// seventh character is '9', the same position GetBarcodeTyp inspects. The '9' test runs
        /// before the length check, and an accepted value must still be 13 digits passing checkEan.
        /// </summary>
        public static bool IsAufgedruckteRezeptNummer(string sRezeptNummer)
        {
            if (string.IsNullOrEmpty(sRezeptNummer))
            {
                return false;
            }

            if (
                sRezeptNummer.StartsWith("2") && !sRezeptNummer.StartsWith("2999990") &&
                !sRezeptNummer.StartsWith("2948968") && !sRezeptNummer.StartsWith("2099999")
                )
            {
                if (sRezeptNummer.Length >= 7 &&
                    sRezeptNummer[6] == '9')
                {
                    return false;
                }

                if (sRezeptNummer.Length == 13)
                {
                    if (sRezeptNummer.All(n => char.IsNumber(n)))
                    {
                        return checkEan(sRezeptNummer);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Requires the literal prefix SG followed by exactly ten digits, 12 characters in all. No
        /// check digit is verified.
        /// </summary>
        public static bool IsSGNummer(string sSGNummer)
        {
            if (string.IsNullOrEmpty(sSGNummer))
            {
                return false;
            }
            if (sSGNummer.StartsWith("SG"))
            {
                if (sSGNummer.Length == 12)
                {
                    return sSGNummer.Substring(2).All(n => char.IsNumber(n));
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the check digit of an EAN-13 code
        /// </summary>
        /// <returns>A Boolean value.</returns>
        public static bool checkEan(string eanCode)
        {
            // Expects at least 13 digit characters, because Int32.Parse throws on anything else,
            // so callers check length and digits first. The last character is the check digit. Of
            // the preceding characters, odd indexes up to 11 are weighted 3 and even indexes up to
            // 10 are weighted 1.
            int PruefZiffer = Int32.Parse((eanCode.Substring(eanCode.Length - 1).ToString()));
            eanCode = eanCode.Substring(0, eanCode.Length - 1);
            int Pos1 = Int32.Parse(eanCode[1].ToString()) + Int32.Parse(eanCode[3].ToString()) + Int32.Parse(eanCode[5].ToString()) + Int32.Parse(eanCode[7].ToString()) + Int32.Parse(eanCode[9].ToString()) + Int32.Parse(eanCode[11].ToString());
            Pos1 = Pos1 * 3;
            int Pos2 = Int32.Parse(eanCode[0].ToString()) + Int32.Parse(eanCode[2].ToString()) + Int32.Parse(eanCode[4].ToString()) + Int32.Parse(eanCode[6].ToString()) + Int32.Parse(eanCode[8].ToString()) + Int32.Parse(eanCode[10].ToString());
            // Worked example 4006381333931: the odd-index digits give 0+6+8+3+3+3 = 23, times 3 =
            // 69, and the even-index digits give 4+0+3+1+3+9 = 20. Then 89 % 10 = 9, so the
            // expected check digit is 10 - 9 = 1, matching the last digit. A sum already divisible
            // by 10 expects 0.
            int value = (Pos1 + Pos2) % 10;

            if (value != 0)
                value = 10 - value;

            if (value != PruefZiffer)
                return false;
            else
                return true;

        }

        /// <summary>
        /// True only for values taken from the eroded second pass in GetBarcodes.
        /// </summary>
        public bool Erode { get; set; }
        public string Code { get; set; }
        public BarcodeTyp Typ { get; set; }
        /// <summary>
        /// Region angle reported by the reader for this code, left at 0 for instances made by
        /// GetBarcode.
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// Used by GetBarcode, while GetBarcodes uses the public constructor with property
        /// initializers.
        /// </summary>
        private Barcode(string code, BarcodeTyp typ)
        {
            Code = code;
            Typ = typ;
        }

        /// <summary>
        /// Classifies a plain string without any image. It returns null when GetBarcodeTyp does not
        /// recognize the string, and otherwise leaves Erode false and Angle 0.
        /// </summary>
        public static Barcode GetBarcode(string code)
        {
            BarcodeTyp? t = GetBarcodeTyp(code);
            if (t == null) return null;
            return new Barcode(code, t.Value);
        }

        /// <summary>
        /// The order of the prefix tests decides the result. SG is tested first, and 2099999 maps
        /// to RezeptId. Other values starting with 20 and at least 7 long are SVNr unless the
        /// seventh character is '9', and any remaining value starting with 2 is a RezeptId. For
        /// example, 2012345… gives SVNr and 2019999… gives RezeptId. NAR and HERNAR are matched
        /// last, anything else returns null, and a null code throws.
        /// </summary>
        private static BarcodeTyp? GetBarcodeTyp(string code)
        {
            if (code.StartsWith("SG"))
            {
                return BarcodeTyp.SGVignette;
            }

            if (code.StartsWith("2099999"))
                return BarcodeTyp.RezeptId;

            if (code.StartsWith("20") && code.Length >= 7 && code[6] != '9')
                return BarcodeTyp.SVNr;

            if (code.StartsWith("2"))
            {
                return BarcodeTyp.RezeptId;
            }

            if (code.StartsWith("NAR"))
            {
                return BarcodeTyp.NAR;
            }
            if (code.StartsWith("HERNAR"))
            {
                return BarcodeTyp.HERNAR;
            }

            return null;
        }
    }
}
