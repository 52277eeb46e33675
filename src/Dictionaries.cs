/*
 * Turns lookup lists stored as XML files in the XmlFiles folder under the startup path into
 * key/value lists for binding, and also generates a list of years. Each getter reloads its file on
 * every read, clears its static backing list and refills it from every Item element. The key comes
 * from the element's first attribute and the value from its text. Because the same list object is
 * returned each time, a list kept from an earlier read is emptied and refilled by the next read of
 * that property. Years uses the same clear-and-refill pattern, but without a file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Forms;



namespace HelperCommon
{
    public static class Dictionaries
    {
        /// <summary>
        /// One backing list per member. Each is a shared static instance that its getter clears and
        /// refills but never replaces.
        /// </summary>
        private static List<KeyValuePair<int, string>> _SubscriberRange = new List<KeyValuePair<int, string>>();
        private static List<KeyValuePair<int, string>> _FullAreaCode = new List<KeyValuePair<int, string>>();
        private static List<KeyValuePair<int, string>> _PhoneAreaCode = new List<KeyValuePair<int, string>>();
        private static List<KeyValuePair<int, string>> _MobileAreaCode = new List<KeyValuePair<int, string>>();
        private static List<KeyValuePair<int, string>> _PayWay = new List<KeyValuePair<int, string>>();
        private static List<KeyValuePair<string, string>> _BankCode = new List<KeyValuePair<string, string>>();
        private static List<KeyValuePair<int, string>> _CreditCardType = new List<KeyValuePair<int, string>>();
        private static List<KeyValuePair<string, string>> _Month = new List<KeyValuePair<string, string>>();
        private static List<KeyValuePair<string, string>> _Years = new List<KeyValuePair<string, string>>();
        private static List<KeyValuePair<int, string>> _EndService = new List<KeyValuePair<int, string>>();
        private static List<KeyValuePair<int, string>> _ProductDataType = new List<KeyValuePair<int, string>>();
        private static List<KeyValuePair<int, string>> _DistributionType = new List<KeyValuePair<int, string>>();
        private static List<KeyValuePair<int, string>> _CallPriority = new List<KeyValuePair<int, string>>();
        private static List<KeyValuePair<int, string>> _CommonParameters = new List<KeyValuePair<int, string>>();
        private static List<KeyValuePair<int, string>> _URLParameters = new List<KeyValuePair<int, string>>();


        /// <summary>
        /// Reads SettingsSubscribe.xml. An Item whose first attribute is "5" and whose text is
        /// Basic gives the pair (5, "Basic"), whatever that attribute is named.
        /// </summary>
        public static List<KeyValuePair<int, string>> SubscriberRange
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\SettingsSubscribe.xml");

                // A missing or malformed file throws from Load before the list is touched. An Item
                // with no attribute, or with a first attribute that is not an integer, throws
                // after Clear and leaves only the items read so far.
                _SubscriberRange.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    // Descendants matches Item elements at any depth, in document order. Value
                    // joins all text inside the element, including text in its children.
                    _SubscriberRange.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _SubscriberRange;
            }
        }


        /// <summary>
        /// Same reload pattern as SubscriberRange, reading FullAreaCode.xml.
        /// </summary>
        public static List<KeyValuePair<int, string>> FullAreaCode
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\FullAreaCode.xml");

                _FullAreaCode.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _FullAreaCode.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _FullAreaCode;
            }
        }


        /// <summary>
        /// Same pattern, reading PhoneAreaCode.xml.
        /// </summary>
        public static List<KeyValuePair<int, string>> PhoneAreaCode
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\PhoneAreaCode.xml");

                _PhoneAreaCode.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _PhoneAreaCode.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _PhoneAreaCode;
            }
        }


        /// <summary>
        /// Same pattern, reading MobileAreaCode.xml.
        /// </summary>
        public static List<KeyValuePair<int, string>> MobileAreaCode
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\MobileAreaCode.xml");

                _MobileAreaCode.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _MobileAreaCode.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _MobileAreaCode;
            }
        }


        /// <summary>
        /// Same pattern, reading PayWay.xml.
        /// </summary>
        public static List<KeyValuePair<int, string>> PayWay
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\PayWay.xml");

                _PayWay.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _PayWay.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _PayWay;
            }
        }


        /// <summary>
        /// Unlike the int-keyed lists, the key stays the attribute's raw text, so a code such as
        /// "012" keeps its leading zero and non-numeric codes are accepted.
        /// </summary>
        public static List<KeyValuePair<string, string>> BankCode
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\BankCode.xml");

                _BankCode.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _BankCode.Add(new KeyValuePair<string, string>(element.FirstAttribute.Value, element.Value));
                }
                return _BankCode;
            }
        }


        public static List<KeyValuePair<int, string>> CreditCardType
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\CreditCardType.xml");

                _CreditCardType.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _CreditCardType.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _CreditCardType;
            }
        }


        /// <summary>
        /// Keys stay text, so "01" remains "01" instead of becoming 1 as it would with an Int32
        /// key.
        /// </summary>
        public static List<KeyValuePair<string, string>> Month
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\Month.xml");

                _Month.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _Month.Add(new KeyValuePair<string, string>(element.FirstAttribute.Value, element.Value));
                }
                return _Month;
            }
        }


        /// <summary>
        /// Builds Count + 2 entries, whose key and text are the same number. For start Y and Count
        /// 3 the keys are "0", Y, Y+1, Y+2 and Y+3.
        /// </summary>
        public static List<KeyValuePair<string, string>> Years(int StartYear, int Count)
        {
            _Years.Clear();
            // An entry with key "0" and empty text always comes first.
            _Years.Add(new KeyValuePair<string, string>("0", String.Empty));
            _Years.Add(new KeyValuePair<string, string>(StartYear.ToString(), StartYear.ToString()));
            // When Count is zero or less the loop does not run, leaving only the "0" entry and
            // StartYear.
            for (int i = 1; i <= Count; i++)
            {
                _Years.Add(new KeyValuePair<string, string>((StartYear + i).ToString(), (StartYear + i).ToString()));
            }
            return _Years;
        }


        /// <summary>
        /// Same reload pattern, reading EndService.xml.
        /// </summary>
        public static List<KeyValuePair<int, string>> EndService
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\EndService.xml");

                _EndService.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _EndService.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _EndService;
            }
        }


        /// <summary>
        /// Same pattern, reading ProductDataType.xml.
        /// </summary>
        public static List<KeyValuePair<int, string>> ProductDataType
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\ProductDataType.xml");

                _ProductDataType.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _ProductDataType.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _ProductDataType;
            }
        }


        /// <summary>
        /// Same pattern, but the file name is plural: DistributionTypes.xml.
        /// </summary>
        public static List<KeyValuePair<int, string>> DistributionType
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\DistributionTypes.xml");

                _DistributionType.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _DistributionType.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _DistributionType;
            }
        }


        /// <summary>
        /// Same pattern, reading CallPriority.xml.
        /// </summary>
        public static List<KeyValuePair<int, string>> CallPriority
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\CallPriority.xml");

                _CallPriority.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _CallPriority.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _CallPriority;
            }
        }


        /// <summary>
        /// Same pattern, reading CommonParameters.xml.
        /// </summary>
        public static List<KeyValuePair<int, string>> CommonParameters
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\CommonParameters.xml");

                _CommonParameters.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _CommonParameters.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _CommonParameters;
            }
        }


        /// <summary>
        /// Same pattern, reading URLParameters.xml; the values are kept as plain text.
        /// </summary>
        public static List<KeyValuePair<int, string>> URLParameters
        {
            get
            {
                XDocument doc = XDocument.Load(Application.StartupPath + @"\XmlFiles\URLParameters.xml");

                _URLParameters.Clear();
                foreach (var element in doc.Descendants("Item"))
                {
                    _URLParameters.Add(new KeyValuePair<int, string>(Int32.Parse(element.FirstAttribute.Value), element.Value));
                }
                return _URLParameters;
            }
        }
    }
}
