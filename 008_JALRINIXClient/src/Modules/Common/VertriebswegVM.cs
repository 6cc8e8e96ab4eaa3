/*
 * Binds a VertriebswegPoco's Id and Name. Getters read the Poco directly. Setters write through to
 * it only when the new value differs, then call UpdateCalcedFields and raise the property's name.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    public class VertriebswegVM : BackedViewModel<VertriebswegPoco>
    {
        public VertriebswegVM()
            : this(new VertriebswegPoco())
        {
        }

        public VertriebswegVM(VertriebswegPoco poco)
            : base(poco)
        {
        }

        public int Id
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<int>.Default.Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Id");
                }
            }
            get
            {
                return Poco.Id;
            }
        }
        /// <summary>
        /// Uses ordinal, case-sensitive comparison. Renaming "Nord" to "nord" is a change, while
        /// assigning null over null does nothing.
        /// </summary>
        public string Name
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.Name, value))
                {
                    Poco.Name = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Name");
                }
            }
            get
            {
                return Poco.Name;
            }
        }
    }
}
