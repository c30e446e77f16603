namespace PelvoNo.MomentumCloudDataServiceNew {
    using System;
    using System.Data.Services.Client;
    using System.Data.Services.Common;
    using System.ComponentModel;
    using System.CodeDom.Compiler;
    
    [EntitySetAttribute("Customers")]
    [DataServiceKeyAttribute("CustomerId")]
    public partial class Customer : object, INotifyPropertyChanged {
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Guid _CustomerId;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _CustomerName;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _ContactName;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _ContactPhone;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _ContactEmail;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _ClinicCount;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _EMRSystem;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _USSystemCount;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _USSystemAge;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _MomentumLicenses;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _StudyCount;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _ImageCount;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _AnnotatedImageCount;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _FacebookImageCount;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _InstagramImageCount;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _EmailImageCount;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _DataSize;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.DateTime _CreationDate;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Data.Services.Client.DataServiceCollection<Clinic> _Clinics = new System.Data.Services.Client.DataServiceCollection<Clinic>(null, System.Data.Services.Client.TrackingMode.None);
        
        public Customer() {
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public static Customer CreateCustomer(System.Guid customerId, string customerName, System.DateTime creationDate) {
            Customer customer = new Customer();
            customer.CustomerId = customerId;
            customer.CustomerName = customerName;
            customer.CreationDate = creationDate;
            return customer;
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Guid CustomerId {
            get {
                return this._CustomerId;
            }
            set {
                this._CustomerId = value;
                this.OnPropertyChanged("CustomerId");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string CustomerName {
            get {
                return this._CustomerName;
            }
            set {
                this._CustomerName = value;
                this.OnPropertyChanged("CustomerName");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string ContactName {
            get {
                return this._ContactName;
            }
            set {
                this._ContactName = value;
                this.OnPropertyChanged("ContactName");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string ContactPhone {
            get {
                return this._ContactPhone;
            }
            set {
                this._ContactPhone = value;
                this.OnPropertyChanged("ContactPhone");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string ContactEmail {
            get {
                return this._ContactEmail;
            }
            set {
                this._ContactEmail = value;
                this.OnPropertyChanged("ContactEmail");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> ClinicCount {
            get {
                return this._ClinicCount;
            }
            set {
                this._ClinicCount = value;
                this.OnPropertyChanged("ClinicCount");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string EMRSystem {
            get {
                return this._EMRSystem;
            }
            set {
                this._EMRSystem = value;
                this.OnPropertyChanged("EMRSystem");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> USSystemCount {
            get {
                return this._USSystemCount;
            }
            set {
                this._USSystemCount = value;
                this.OnPropertyChanged("USSystemCount");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> USSystemAge {
            get {
                return this._USSystemAge;
            }
            set {
                this._USSystemAge = value;
                this.OnPropertyChanged("USSystemAge");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> MomentumLicenses {
            get {
                return this._MomentumLicenses;
            }
            set {
                this._MomentumLicenses = value;
                this.OnPropertyChanged("MomentumLicenses");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> StudyCount {
            get {
                return this._StudyCount;
            }
            set {
                this._StudyCount = value;
                this.OnPropertyChanged("StudyCount");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> ImageCount {
            get {
                return this._ImageCount;
            }
            set {
                this._ImageCount = value;
                this.OnPropertyChanged("ImageCount");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> AnnotatedImageCount {
            get {
                return this._AnnotatedImageCount;
            }
            set {
                this._AnnotatedImageCount = value;
                this.OnPropertyChanged("AnnotatedImageCount");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> FacebookImageCount {
            get {
                return this._FacebookImageCount;
            }
            set {
                this._FacebookImageCount = value;
                this.OnPropertyChanged("FacebookImageCount");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> InstagramImageCount {
            get {
                return this._InstagramImageCount;
            }
            set {
                this._InstagramImageCount = value;
                this.OnPropertyChanged("InstagramImageCount");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> EmailImageCount {
            get {
                return this._EmailImageCount;
            }
            set {
                this._EmailImageCount = value;
                this.OnPropertyChanged("EmailImageCount");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> DataSize {
            get {
                return this._DataSize;
            }
            set {
                this._DataSize = value;
                this.OnPropertyChanged("DataSize");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.DateTime CreationDate {
            get {
                return this._CreationDate;
            }
            set {
                this._CreationDate = value;
                this.OnPropertyChanged("CreationDate");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Data.Services.Client.DataServiceCollection<Clinic> Clinics {
            get {
                return this._Clinics;
            }
            set {
                this._Clinics = value;
                this.OnPropertyChanged("Clinics");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        protected virtual void OnPropertyChanged(string property) {
            if ((this.PropertyChanged != null)) {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    }
    
    [EntitySetAttribute("Images")]
    [DataServiceKeyAttribute("ImageId")]
    public partial class Image : object, INotifyPropertyChanged {
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Guid _ImageId;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Guid _StudyId;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _FileName;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _Caption;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<bool> _Annotated;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _AnnotatedFileName;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<bool> _FacebookShared;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<bool> _InstagramShared;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<bool> _EmailShared;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _DataSize;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.DateTime _CreationDate;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private Study _Study;
        
        public Image() {
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public static Image CreateImage(System.Guid imageId, System.Guid studyId, System.DateTime creationDate) {
            Image image = new Image();
            image.ImageId = imageId;
            image.StudyId = studyId;
            image.CreationDate = creationDate;
            return image;
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Guid ImageId {
            get {
                return this._ImageId;
            }
            set {
                this._ImageId = value;
                this.OnPropertyChanged("ImageId");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Guid StudyId {
            get {
                return this._StudyId;
            }
            set {
                this._StudyId = value;
                this.OnPropertyChanged("StudyId");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string FileName {
            get {
                return this._FileName;
            }
            set {
                this._FileName = value;
                this.OnPropertyChanged("FileName");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string Caption {
            get {
                return this._Caption;
            }
            set {
                this._Caption = value;
                this.OnPropertyChanged("Caption");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<bool> Annotated {
            get {
                return this._Annotated;
            }
            set {
                this._Annotated = value;
                this.OnPropertyChanged("Annotated");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string AnnotatedFileName {
            get {
                return this._AnnotatedFileName;
            }
            set {
                this._AnnotatedFileName = value;
                this.OnPropertyChanged("AnnotatedFileName");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<bool> FacebookShared {
            get {
                return this._FacebookShared;
            }
            set {
                this._FacebookShared = value;
                this.OnPropertyChanged("FacebookShared");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<bool> InstagramShared {
            get {
                return this._InstagramShared;
            }
            set {
                this._InstagramShared = value;
                this.OnPropertyChanged("InstagramShared");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<bool> EmailShared {
            get {
                return this._EmailShared;
            }
            set {
                this._EmailShared = value;
                this.OnPropertyChanged("EmailShared");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> DataSize {
            get {
                return this._DataSize;
            }
            set {
                this._DataSize = value;
                this.OnPropertyChanged("DataSize");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.DateTime CreationDate {
            get {
                return this._CreationDate;
            }
            set {
                this._CreationDate = value;
                this.OnPropertyChanged("CreationDate");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public Study Study {
            get {
                return this._Study;
            }
            set {
                this._Study = value;
                this.OnPropertyChanged("Study");
            }
        }
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        protected virtual void OnPropertyChanged(string property) {
            if ((this.PropertyChanged != null)) {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    }
}
