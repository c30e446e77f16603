/*
 * Two data service entity types that each hold only a Guid key. The EntitySet and DataServiceKey
 * attributes bind that key to a set name and a key property. Setting the key always raises
 * PropertyChanged with the property's name, so whatever listens to the object sees every
 * assignment, including one of the same value.
 */
namespace PelvoNo.MomentumCloudDataServiceNew {
    using System.ComponentModel;
    using System.Data.Services.Common;

    /// <summary>
    /// A clinic of a customer of the cloud data service, by its key.
    /// </summary>
    [EntitySetAttribute("Clinics")]
    [DataServiceKeyAttribute("ClinicId")]
    public partial class Clinic : object, INotifyPropertyChanged {

        private System.Guid _ClinicId;

        public System.Guid ClinicId {
            get {
                return this._ClinicId;
            }
            set {
                this._ClinicId = value;
                this.OnPropertyChanged("ClinicId");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached. With none, the setter just stores the
        /// key and nothing else happens.
        /// </summary>
        protected virtual void OnPropertyChanged(string property) {
            if ((this.PropertyChanged != null)) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// A study of the cloud data service that images belong to, by its key.
    /// </summary>
    [EntitySetAttribute("Studies")]
    [DataServiceKeyAttribute("StudyId")]
    public partial class Study : object, INotifyPropertyChanged {

        private System.Guid _StudyId;

        public System.Guid StudyId {
            get {
                return this._StudyId;
            }
            set {
                this._StudyId = value;
                this.OnPropertyChanged("StudyId");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Same notify pattern as Clinic, with the same rule: assigning an equal Guid still raises
        /// the event.
        /// </summary>
        protected virtual void OnPropertyChanged(string property) {
            if ((this.PropertyChanged != null)) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
