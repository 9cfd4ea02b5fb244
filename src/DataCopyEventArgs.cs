/*
 * Carries a data-copy request: a DataCopyType command, a name and the list of DataType items it
 * applies to. All three are set once in the constructor and exposed only through read-only
 * properties.
 */
using System;
using System.Collections.Generic;
using Calderix.Communication.Types;

namespace Calderix.GUI {
    public class DataCopyEventArgs : EventArgs {
        private string name;
        private List<DataType> buffer;
        private DataCopyType type;

        /// <summary>
        /// The list is stored as given, so the Data property returns this same list object.
        /// </summary>
        public DataCopyEventArgs(DataCopyType type, string name, List<DataType> data) {
            this.type = type;
            this.name = name;
            this.buffer = data;
        }

        public DataCopyType Command {
            get {
                return this.type;
            }
        }

        public string Name {
            get {
                return this.name;
            }
        }

        public List<DataType> Data {
            get {
                return this.buffer;
            }
        }

    }
}
