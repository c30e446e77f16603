namespace Singletons {
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows.Forms;
    
    
    internal class AboutBox : System.Windows.Forms.Form {
        
        /// <summary>
        /// Public and read at call time, so a change made after construction still takes effect in
        /// UpdateInfo or AppendDetail if it happens before they run.
        /// </summary>
        public bool IsRightToLeft;
        
        private System.ComponentModel.IContainer components;
        
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        
        private System.Windows.Forms.PictureBox logoPictureBox;
        
        private System.Windows.Forms.Label labelProductName;
        
        private System.Windows.Forms.Label labelVersion;
        
        private System.Windows.Forms.Label labelCopyright;
        
        private System.Windows.Forms.TextBox textBoxDescription;
        
        private System.Windows.Forms.Button okButton;
        
        private System.Windows.Forms.LinkLabel linkLabelWebsite;
        
        private System.Windows.Forms.LinkLabel linkLabelCompanyName;
        
        /// <summary>
        /// The flag is read before InitializeComponent, so it is already set when any handler
        /// registered there runs.
        /// </summary>
        public AboutBox() {
            this.IsRightToLeft = (EmbeddedData.ReadInt(1384) != 0);
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Only the form-level string and the product label differ between branches; the
        /// right-to-left branch joins a table string onto the product name. Each link label then
        /// gets two ranges. For the company label, the first range has the company name's length.
        /// The second starts at the company length plus the length of a separator string. For
        /// example, with a 10-character company name and a 3-character separator, the second range
        /// starts at 13. The website ranges are measured from a different table string than the one
        /// placed on that label, so changing one of those strings without the other moves the
        /// ranges.
        /// </summary>
        private void UpdateInfo() {
            if (this.IsRightToLeft) {
                Holder0382.Invoke(this, StringTable.ReadString(
                            1212));
                Holder0382.Invoke(this.labelProductName, PathCombiner.Call(
                            AssemblyProduct, StringTable.ReadString(1271)));
            }
            else {
                Holder0382.Invoke(this, StringTable.ReadString(1302));
                Holder0382.Invoke(this.labelProductName, this.AssemblyProduct);
            }
            Holder0382.Invoke(this.labelVersion, Holder0332.Call(
                        StringTable.ReadString(1331), this.CodeBase));
            Holder0382.Invoke(this.labelCopyright, this.AssemblyCopyright);
            Holder0382.Invoke(this.linkLabelCompanyName, PathCombiner.Call(
                        this.AssemblyCompany, StringTable.ReadString(1354)));
            SingletonHolder1115.Invoke(ControlTextAccessor.Invoke(this.linkLabelCompanyName), Holder1252.Call(EmbeddedData.ReadInt(636), StringLength.Invoke(
                            this.AssemblyCompany), StringTable.ReadString(1411)));
            SingletonHolder1115.Invoke(ControlTextAccessor.Invoke(this.linkLabelCompanyName), Holder1252.Call(StringLength.Invoke(
                            this.AssemblyCompany) + StringLength.Call(StringTable.ReadString(1464)), StringLength.Call(
                            StringTable.ReadString(1473)), StringTable.ReadString(1522)));
            Holder0382.Invoke(this.linkLabelWebsite, StringTable.ReadString(1571));
            SingletonHolder1115.Invoke(ControlTextAccessor.Invoke(this.linkLabelWebsite), Holder1252.Call(EmbeddedData.ReadInt(640), StringLength.Call(
                            StringTable.ReadString(1620)), StringTable.ReadString(1645)));
            SingletonHolder1115.Invoke(ControlTextAccessor.Invoke(this.linkLabelWebsite), Holder1252.Call(StringLength.Call(
                            StringTable.ReadString(1620)) + StringLength.Call(StringTable.ReadString(1464)), StringLength.Call(
                            StringTable.ReadString(1730)), StringTable.ReadString(1747)));
        }
        
        /// <summary>
        /// Searches the assembly from AssemblyProvider for title attributes, with the inherit flag
        /// taken from embedded data. The slot index also comes from embedded data and must be below
        /// the attribute count. When there is no title attribute, or when the Holder0043 check
        /// fails, the value is derived from the assembly itself through two helpers.
        /// </summary>
        public string AssemblyTitle {
            get {
                // Get all Assembly Title Attribute's
                object[] attributes = Holder0953.Invoke(AssemblyProvider.Call(), InstanceHolder16.Call(AssemblyTitleAttributeTypeHandle.GetHandleOfAssemblyTitleAttribute()), EmbeddedData.ReadInt(644) != 0);
                if ((ArrayLength.Get(attributes) != 0)) {
                    // If there is an Assembly Title Attribute, return its value
                    AssemblyTitleAttribute titleAttribute = AssemblyTitleAttributeCast.ToAssemblyTitleAttribute(attributes[EmbeddedData.ReadInt(648)]);
                    if (Holder0043.Call(Holder1343.Invoke(titleAttribute), string.Empty)) {
                        return Holder1343.Invoke(titleAttribute);
                    }
                }
                return SingletonHolder1055.Call(SingletonHolder0432.Invoke(AssemblyProvider.Call()));
            }
        }
        
        public string AssemblyDirectory {
            get {
                return SingletonHolder1432.Invoke(Holder0872.Invoke(SingletonHolder094.Invoke(AssemblyProvider.Call())));
            }
        }
        
        /// <summary>
        /// Feeds the version label in UpdateInfo and is computed again on every get.
        /// </summary>
        public string CodeBase {
            get {
                return Holder146.Invoke(SharedInstanceHolder154.Call(AssemblyInfoAccessor.Invoke(AssemblyProvider.Call())));
            }
        }
        
        public string AssemblyDescription {
            get {
                // Get all Description property attributes
                object[] descriptionAttribute = Holder0953.Invoke(AssemblyProvider.Call(), InstanceHolder16.Call(AssemblyDescriptionAttributeTypeHandle.GetHandleOfAssemblyDescriptionAttribute()), EmbeddedData.ReadInt(652) != 0);
                // If no description property attribute, return an empty string
                if ((ArrayLength.Get(descriptionAttribute) == 0)) {
                    return "";
                }
                // If there is description property attribute, return its value
                return DescriptionAccessor.Invoke(AssemblyDescriptionAttributeCast.ToAssemblyDescriptionAttribute(descriptionAttribute[EmbeddedData.ReadInt(656)]));
            }
        }
        
        /// <summary>
        /// Re-reads the attributes on every get. An assembly without a product attribute gives an
        /// empty product label, or only the joined table string in the right-to-left branch.
        /// </summary>
        public string AssemblyProduct {
            get {
                // Gather all Product property attributes
                object[] productAttribute = Holder0953.Invoke(AssemblyProvider.Call(), InstanceHolder16.Call(AssemblyProductAttributeTypeHandle.GetHandleOfAssemblyProductAttribute()), EmbeddedData.ReadInt(660) != 0);
                // If there aren't any, return an empty string
                if ((ArrayLength.Get(productAttribute) == 0)) {
                    return "";
                }
                // If there is, return its value
                return SentinelHolder075.Invoke(AssemblyProductAttributeCast.ToAssemblyProductAttribute(productAttribute[EmbeddedData.ReadInt(664)]));
            }
        }
        
        public string AssemblyCopyright {
            get {
                // Gather all Copyright property attributes
                object[] copyrightAttribute = Holder0953.Invoke(AssemblyProvider.Call(), InstanceHolder16.Call(AssemblyCopyrightAttributeTypeHandle.GetHandleOfAssemblyCopyrightAttribute()), EmbeddedData.ReadInt(668) != 0);
                // If there aren't any, return an empty string
                if ((ArrayLength.Get(copyrightAttribute) == 0)) {
                    return "";
                }
                // If there is, return its value
                return CopyrightAccessor.Invoke(AssemblyCopyrightAttributeCast.ToAssemblyCopyrightAttribute(copyrightAttribute[EmbeddedData.ReadInt(672)]));
            }
        }
        
        /// <summary>
        /// UpdateInfo reads this property three times, and each read repeats the attribute lookup.
        /// When no company attribute exists it returns "", so the first company range gets length 0
        /// and the second starts right at the separator length.
        /// </summary>
        public string AssemblyCompany {
            get {
                // Gather all Company property attributes
                object[] companyAttribute = Holder0953.Invoke(AssemblyProvider.Call(), InstanceHolder16.Call(AssemblyCompanyAttributeTypeHandle.GetHandleOfAssemblyCompanyAttribute()), EmbeddedData.ReadInt(676) != 0);
                // If there aren't any, return an empty string
                if ((ArrayLength.Get(companyAttribute) == 0)) {
                    return "";
                }
                // If there is, return its value
                return SingletonHolder0863.Invoke(AssemblyCompanyAttributeCast.ToAssemblyCompanyAttribute(companyAttribute[EmbeddedData.ReadInt(680)]));
            }
        }
        
        /// <summary>
        /// Both link handlers pass the clicked link from the event args through the same helper
        /// chain to SingletonHolder0242 and keep the returned Process only in a local. Which label
        /// fired makes no difference to what runs.
        /// </summary>
        private void linkLabelCompanyName_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            // This function is used as an event handler.
            System.Diagnostics.Process process = SingletonHolder0242.Call(SingletonHolder1432.Invoke(Holder1463.Invoke(LinkAccessor.Invoke(e))));
        }
        
        /// <summary>
        /// Same chain as the company handler; it is registered on the website label in
        /// InitializeComponent.
        /// </summary>
        private void linkLabelWebsite_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            // This function is used as an event handler.
            System.Diagnostics.Process processHandle = SingletonHolder0242.Call(SingletonHolder1432.Invoke(Holder1463.Invoke(LinkAccessor.Invoke(e))));
        }
        
        /// <summary>
        /// The three table strings are read once, before the branch, so both layouts share them.
        /// The right-to-left branch assigns 13 slots and starts with an extra table string ahead of
        /// detail. The other branch assigns 10 slots. In both, two InstanceHolder036 results sit
        /// between each pair of text pieces. Array sizes and slot indices come from embedded data,
        /// so they must yield distinct in-range slots. Any slot left unassigned stays null when
        /// SingletonHolder1072 combines the array for the description box.
        /// </summary>
        public void AppendDetail(string detail) {
            string kioskTextUrl = StringTable.ReadString(1802);
            string residential = StringTable.ReadString(1970);
            string custom = StringTable.ReadString(2234);
            if (this.IsRightToLeft) {
                string[] parts = StringArrayFactory.CreateStringArray(EmbeddedData.ReadInt(684));
                parts[EmbeddedData.ReadInt(688)] = StringTable.ReadString(2456);
                parts[EmbeddedData.ReadInt(692)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(696)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(700)] = detail;
                parts[EmbeddedData.ReadInt(704)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(708)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(712)] = kioskTextUrl;
                parts[EmbeddedData.ReadInt(716)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(720)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(724)] = residential;
                parts[EmbeddedData.ReadInt(728)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(732)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(736)] = custom;
                Holder0382.Invoke(this.textBoxDescription, SingletonHolder1072.Call(parts));
            }
            else {
                string[] parts = StringArrayFactory.CreateStringArray(EmbeddedData.ReadInt(740));
                parts[EmbeddedData.ReadInt(744)] = detail;
                parts[EmbeddedData.ReadInt(748)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(752)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(756)] = kioskTextUrl;
                parts[EmbeddedData.ReadInt(760)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(764)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(768)] = residential;
                parts[EmbeddedData.ReadInt(772)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(776)] = InstanceHolder036.Call();
                parts[EmbeddedData.ReadInt(780)] = custom;
                Holder0382.Invoke(this.textBoxDescription, SingletonHolder1072.Call(parts));
            }
        }
        
        /// <summary>
        /// Compares the key value from the event args with an embedded constant and, on a match,
        /// passes the form and an embedded DialogResult to a helper. The KeyPreview flags set at
        /// the end of InitializeComponent decide whether keys pressed over child controls reach
        /// this handler.
        /// </summary>
        private void AboutBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if ((((int)(SingletonHolder28.Invoke(e))) == EmbeddedData.ReadInt(784))) {
                SingletonHolder0013.Call(this, ((System.Windows.Forms.DialogResult)(EmbeddedData.ReadInt(788))));
            }
        }
        
        /// <summary>
        /// Assembly details therefore appear only once this handler runs, after construction.
        /// </summary>
        private void AboutBox_Load(object sender, System.EventArgs e) {
            this.UpdateInfo();
        }
        
        /// <summary>
        /// The container is disposed only on the managed path and only when it is non-null;
        /// base.Dispose runs in both cases, after the container.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if ((disposing && (this.components != null))) {
                Holder102.Invoke(this.components);
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// All nine controls are created first, because every later call refers to them. Two column
        /// styles and eight row styles are added to the table panel, and eight children are placed
        /// in cells whose column and row come from embedded data. Each child then gets its dock,
        /// location, padding, sizes, tab index and text, taken from embedded data and the string
        /// table. The link, load and key handlers are registered before the closing helper calls on
        /// the panel, the picture box and the form.
        /// </summary>
        private void InitializeComponent() {
            this.tableLayoutPanel = TableLayoutPanelFactory.Call();
            this.logoPictureBox = PictureBoxFactory.Call();
            this.labelProductName = DefaultHolder126.Call();
            this.labelVersion = DefaultHolder126.Call();
            this.labelCopyright = DefaultHolder126.Call();
            this.textBoxDescription = TextBoxFactory.Call();
            this.okButton = SingletonHolder0532.Call();
            this.linkLabelWebsite = LinkLabelFactory.Call();
            this.linkLabelCompanyName = LinkLabelFactory.Call();
            SingletonHolder1464.Invoke(this.tableLayoutPanel);
            SingletonHolder90.Invoke(this.logoPictureBox);
            SingletonHolder1464.Call(this);
            ColumnCountSetter.Invoke(this.tableLayoutPanel, EmbeddedData.ReadInt(792));
            int w = SingletonHolder16.Invoke(ColumnStylesAccessor.Invoke(this.tableLayoutPanel), SingletonHolder0594.Call(((System.Windows.Forms.SizeType)(EmbeddedData.ReadInt(796))), EmbeddedData.ReadFloat(800)));
            int z = SingletonHolder16.Invoke(ColumnStylesAccessor.Invoke(this.tableLayoutPanel), SingletonHolder0594.Call(((System.Windows.Forms.SizeType)(EmbeddedData.ReadInt(804))), EmbeddedData.ReadFloat(808)));
            Holder1392.Invoke(SingletonHolder031.Invoke(this.tableLayoutPanel), this.logoPictureBox, EmbeddedData.ReadInt(812), EmbeddedData.ReadInt(816));
            Holder1392.Invoke(SingletonHolder031.Invoke(this.tableLayoutPanel), this.labelProductName, EmbeddedData.ReadInt(820), EmbeddedData.ReadInt(824));
            Holder1392.Invoke(SingletonHolder031.Invoke(this.tableLayoutPanel), this.labelVersion, EmbeddedData.ReadInt(828), EmbeddedData.ReadInt(832));
            Holder1392.Invoke(SingletonHolder031.Invoke(this.tableLayoutPanel), this.labelCopyright, EmbeddedData.ReadInt(836), EmbeddedData.ReadInt(840));
            Holder1392.Invoke(SingletonHolder031.Invoke(this.tableLayoutPanel), this.textBoxDescription, EmbeddedData.ReadInt(844), EmbeddedData.ReadInt(848));
            Holder1392.Invoke(SingletonHolder031.Invoke(this.tableLayoutPanel), this.okButton, EmbeddedData.ReadInt(852), EmbeddedData.ReadInt(856));
            Holder1392.Invoke(SingletonHolder031.Invoke(this.tableLayoutPanel), this.linkLabelWebsite, EmbeddedData.ReadInt(860), EmbeddedData.ReadInt(864));
            Holder1392.Invoke(SingletonHolder031.Invoke(this.tableLayoutPanel), this.linkLabelCompanyName, EmbeddedData.ReadInt(868), EmbeddedData.ReadInt(872));
            SharedInstanceHolder18.Invoke(this.tableLayoutPanel, ((System.Windows.Forms.DockStyle)(EmbeddedData.ReadInt(876))));
            LocationSetter.Invoke(this.tableLayoutPanel, new System.Drawing.Point(EmbeddedData.ReadInt(880), EmbeddedData.ReadInt(884)));
            SingletonHolder68.Invoke(this.tableLayoutPanel, StringTable.ReadString(
                        2481));
            SentinelHolder046.Invoke(this.tableLayoutPanel, EmbeddedData.ReadInt(888));
            Holder0602.Invoke(Holder036.Invoke(this.tableLayoutPanel), SharedInstanceHolder150.Call(((System.Windows.Forms.SizeType)(EmbeddedData.ReadInt(892))), EmbeddedData.ReadFloat(896)));
            Holder0602.Invoke(Holder036.Invoke(this.tableLayoutPanel), SharedInstanceHolder150.Call(((System.Windows.Forms.SizeType)(EmbeddedData.ReadInt(900))), EmbeddedData.ReadFloat(904)));
            Holder0602.Invoke(Holder036.Invoke(this.tableLayoutPanel), SharedInstanceHolder150.Call(((System.Windows.Forms.SizeType)(EmbeddedData.ReadInt(908))), EmbeddedData.ReadFloat(912)));
            Holder0602.Invoke(Holder036.Invoke(this.tableLayoutPanel), SharedInstanceHolder150.Call(((System.Windows.Forms.SizeType)(EmbeddedData.ReadInt(916))), EmbeddedData.ReadFloat(920)));
            Holder0602.Invoke(Holder036.Invoke(this.tableLayoutPanel), SharedInstanceHolder150.Call(((System.Windows.Forms.SizeType)(EmbeddedData.ReadInt(924))), EmbeddedData.ReadFloat(928)));
            Holder0602.Invoke(Holder036.Invoke(this.tableLayoutPanel), SharedInstanceHolder150.Call(((System.Windows.Forms.SizeType)(EmbeddedData.ReadInt(932))), EmbeddedData.ReadFloat(936)));
            Holder0602.Invoke(Holder036.Invoke(this.tableLayoutPanel), SharedInstanceHolder150.Call(((System.Windows.Forms.SizeType)(EmbeddedData.ReadInt(940))), EmbeddedData.ReadFloat(944)));
            Holder0602.Invoke(Holder036.Invoke(this.tableLayoutPanel), SharedInstanceHolder150.Call(((System.Windows.Forms.SizeType)(EmbeddedData.ReadInt(948))), EmbeddedData.ReadFloat(952)));
            SingletonHolder72.Invoke(this.tableLayoutPanel, new System.Drawing.Size(EmbeddedData.ReadInt(956), EmbeddedData.ReadInt(960)));
            SingletonHolder0972.Invoke(this.tableLayoutPanel, EmbeddedData.ReadInt(964));
            SharedInstanceHolder18.Invoke(this.logoPictureBox, ((System.Windows.Forms.DockStyle)(EmbeddedData.ReadInt(968))));
            SingletonHolder1013.Invoke(this.logoPictureBox, SingletonHolder48.Call());
            LocationSetter.Invoke(this.logoPictureBox, new System.Drawing.Point(EmbeddedData.ReadInt(972), EmbeddedData.ReadInt(976)));
            SingletonHolder68.Invoke(this.logoPictureBox, StringTable.ReadString(
                        2514));
            SingletonHolder040.Invoke(this.tableLayoutPanel, this.logoPictureBox, EmbeddedData.ReadInt(980));
            SingletonHolder72.Invoke(this.logoPictureBox, new System.Drawing.Size(EmbeddedData.ReadInt(984), EmbeddedData.ReadInt(988)));
            Holder1383.Invoke(this.logoPictureBox, ((System.Windows.Forms.PictureBoxSizeMode)(EmbeddedData.ReadInt(992))));
            SharedInstanceHolder96.Invoke(this.logoPictureBox, EmbeddedData.ReadInt(996));
            SingletonHolder0982.Invoke(this.logoPictureBox, EmbeddedData.ReadInt(1000) != 0);
            SharedInstanceHolder18.Invoke(this.labelProductName, ((System.Windows.Forms.DockStyle)(EmbeddedData.ReadInt(1004))));
            LocationSetter.Invoke(this.labelProductName, new System.Drawing.Point(EmbeddedData.ReadInt(1008), EmbeddedData.ReadInt(1012)));
            Holder096.Invoke(this.labelProductName, new System.Windows.Forms.Padding(EmbeddedData.ReadInt(1016), EmbeddedData.ReadInt(1020), EmbeddedData.ReadInt(1024), EmbeddedData.ReadInt(1028)));
            Holder0942.Invoke(this.labelProductName, new System.Drawing.Size(EmbeddedData.ReadInt(1032), EmbeddedData.ReadInt(1036)));
            SingletonHolder68.Invoke(this.labelProductName, StringTable.ReadString(
                        2543));
            SingletonHolder72.Invoke(this.labelProductName, new System.Drawing.Size(EmbeddedData.ReadInt(1040), EmbeddedData.ReadInt(1044)));
            SingletonHolder0972.Invoke(this.labelProductName, EmbeddedData.ReadInt(1048));
            Holder0382.Invoke(this.labelProductName, StringTable.ReadString(
                        2576));
            Holder068.Invoke(this.labelProductName, ((System.Drawing.ContentAlignment)(EmbeddedData.ReadInt(1052))));
            SharedInstanceHolder18.Invoke(this.labelVersion, ((System.Windows.Forms.DockStyle)(EmbeddedData.ReadInt(1056))));
            LocationSetter.Invoke(this.labelVersion, new System.Drawing.Point(EmbeddedData.ReadInt(1060), EmbeddedData.ReadInt(1064)));
            Holder096.Invoke(this.labelVersion, new System.Windows.Forms.Padding(EmbeddedData.ReadInt(1068), EmbeddedData.ReadInt(1072), EmbeddedData.ReadInt(1076), EmbeddedData.ReadInt(1080)));
            Holder0942.Invoke(this.labelVersion, new System.Drawing.Size(EmbeddedData.ReadInt(1084), EmbeddedData.ReadInt(1088)));
            SingletonHolder68.Invoke(this.labelVersion, StringTable.ReadString(
                        2601));
            SingletonHolder72.Invoke(this.labelVersion, new System.Drawing.Size(EmbeddedData.ReadInt(1092), EmbeddedData.ReadInt(1096)));
            SingletonHolder0972.Invoke(this.labelVersion, EmbeddedData.ReadInt(1100));
            Holder0382.Invoke(this.labelVersion, StringTable.ReadString(
                        2626));
            Holder068.Invoke(this.labelVersion, ((System.Drawing.ContentAlignment)(EmbeddedData.ReadInt(1104))));
            SharedInstanceHolder18.Invoke(this.labelCopyright, ((System.Windows.Forms.DockStyle)(EmbeddedData.ReadInt(1108))));
            LocationSetter.Invoke(this.labelCopyright, new System.Drawing.Point(EmbeddedData.ReadInt(1112), EmbeddedData.ReadInt(1116)));
            Holder096.Invoke(this.labelCopyright, new System.Windows.Forms.Padding(EmbeddedData.ReadInt(1120), EmbeddedData.ReadInt(1124), EmbeddedData.ReadInt(1128), EmbeddedData.ReadInt(1132)));
            Holder0942.Invoke(this.labelCopyright, new System.Drawing.Size(EmbeddedData.ReadInt(1136), EmbeddedData.ReadInt(1140)));
            SingletonHolder68.Invoke(this.labelCopyright, StringTable.ReadString(
                        2641));
            SingletonHolder72.Invoke(this.labelCopyright, new System.Drawing.Size(EmbeddedData.ReadInt(1144), EmbeddedData.ReadInt(1148)));
            SingletonHolder0972.Invoke(this.labelCopyright, EmbeddedData.ReadInt(1152));
            Holder0382.Invoke(this.labelCopyright, StringTable.ReadString(
                        2670));
            Holder068.Invoke(this.labelCopyright, ((System.Drawing.ContentAlignment)(EmbeddedData.ReadInt(1156))));
            SharedInstanceHolder18.Invoke(this.textBoxDescription, ((System.Windows.Forms.DockStyle)(EmbeddedData.ReadInt(1160))));
            LocationSetter.Invoke(this.textBoxDescription, new System.Drawing.Point(EmbeddedData.ReadInt(1164), EmbeddedData.ReadInt(1168)));
            Holder096.Invoke(this.textBoxDescription, new System.Windows.Forms.Padding(EmbeddedData.ReadInt(1172), EmbeddedData.ReadInt(1176), EmbeddedData.ReadInt(1180), EmbeddedData.ReadInt(1184)));
            Holder1043.Invoke(this.textBoxDescription, EmbeddedData.ReadInt(1188) != 0);
            SingletonHolder68.Invoke(this.textBoxDescription, StringTable.ReadString(
                        2689));
            ControlTabSetter.Invoke(this.textBoxDescription, EmbeddedData.ReadInt(1192) != 0);
            ScrollBarsSetter.Invoke(this.textBoxDescription, ((System.Windows.Forms.ScrollBars)(EmbeddedData.ReadInt(1196))));
            SingletonHolder72.Invoke(this.textBoxDescription, new System.Drawing.Size(EmbeddedData.ReadInt(1200), EmbeddedData.ReadInt(1204)));
            SingletonHolder0972.Invoke(this.textBoxDescription, EmbeddedData.ReadInt(1208));
            TabStopSetter.Invoke(this.textBoxDescription, EmbeddedData.ReadInt(1212) != 0);
            Holder0382.Invoke(this.textBoxDescription, StringTable.ReadString(
                        2726));
            Holder0133.Invoke(this.okButton, ((System.Windows.Forms.AnchorStyles)(EmbeddedData.ReadInt(1216))));
            Holder043.Invoke(this.okButton, ((System.Windows.Forms.DialogResult)(EmbeddedData.ReadInt(1220))));
            LocationSetter.Invoke(this.okButton, new System.Drawing.Point(EmbeddedData.ReadInt(1224), EmbeddedData.ReadInt(1228)));
            SingletonHolder68.Invoke(this.okButton, StringTable.ReadString(
                        2749));
            SingletonHolder72.Invoke(this.okButton, new System.Drawing.Size(EmbeddedData.ReadInt(1232), EmbeddedData.ReadInt(1236)));
            SingletonHolder0972.Invoke(this.okButton, EmbeddedData.ReadInt(1240));
            Holder0382.Invoke(this.okButton, StringTable.ReadString(
                        2766));
            LocationSetter.Invoke(this.linkLabelWebsite, new System.Drawing.Point(EmbeddedData.ReadInt(1244), EmbeddedData.ReadInt(1248)));
            Holder096.Invoke(this.linkLabelWebsite, new System.Windows.Forms.Padding(EmbeddedData.ReadInt(1252), EmbeddedData.ReadInt(1256), EmbeddedData.ReadInt(1260), EmbeddedData.ReadInt(1264)));
            SingletonHolder68.Invoke(this.linkLabelWebsite, StringTable.ReadString(
                        2773));
            SingletonHolder72.Invoke(this.linkLabelWebsite, new System.Drawing.Size(EmbeddedData.ReadInt(1268), EmbeddedData.ReadInt(1272)));
            SingletonHolder0972.Invoke(this.linkLabelWebsite, EmbeddedData.ReadInt(1276));
            LinkTabStopSetter.Invoke(this.linkLabelWebsite, EmbeddedData.ReadInt(1280) != 0);
            Holder0382.Invoke(this.linkLabelWebsite, StringTable.ReadString(
                        2816));
            SingletonHolder0392.Invoke(this.linkLabelWebsite, new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelWebsite_LinkClicked));
            LocationSetter.Invoke(this.linkLabelCompanyName, new System.Drawing.Point(EmbeddedData.ReadInt(1284), EmbeddedData.ReadInt(1288)));
            Holder096.Invoke(this.linkLabelCompanyName, new System.Windows.Forms.Padding(EmbeddedData.ReadInt(1292), EmbeddedData.ReadInt(1296), EmbeddedData.ReadInt(1300), EmbeddedData.ReadInt(1304)));
            SingletonHolder68.Invoke(this.linkLabelCompanyName, StringTable.ReadString(
                        2881));
            SingletonHolder72.Invoke(this.linkLabelCompanyName, new System.Drawing.Size(EmbeddedData.ReadInt(1308), EmbeddedData.ReadInt(1312)));
            SingletonHolder0972.Invoke(this.linkLabelCompanyName, EmbeddedData.ReadInt(1316));
            LinkTabStopSetter.Invoke(this.linkLabelCompanyName, EmbeddedData.ReadInt(1320) != 0);
            Holder0382.Invoke(this.linkLabelCompanyName, StringTable.ReadString(
                        2914));
            SingletonHolder0392.Invoke(this.linkLabelCompanyName, new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelCompanyName_LinkClicked));
            AutoScaleSetter.Call(this, this.okButton);
            SingletonHolder0113.Call(this, new System.Drawing.SizeF(EmbeddedData.ReadFloat(1324), EmbeddedData.ReadFloat(1328)));
            AutoScaleModeSetter.Call(this, ((System.Windows.Forms.AutoScaleMode)(EmbeddedData.ReadInt(1332))));
            Holder0792.Call(this, new System.Drawing.Size(EmbeddedData.ReadInt(1336), EmbeddedData.ReadInt(1340)));
            SharedInstanceHolder06.Invoke(SingletonHolder0174.Call(this), this.tableLayoutPanel);
            BorderStyleSetter.Call(this, ((System.Windows.Forms.FormBorderStyle)(EmbeddedData.ReadInt(1344))));
            SingletonHolder1185.Call(this, EmbeddedData.ReadInt(1348) != 0);
            SharedInstanceHolder36.Call(this, EmbeddedData.ReadInt(1352) != 0);
            SingletonHolder0573.Call(this, EmbeddedData.ReadInt(1356) != 0);
            SingletonHolder68.Call(this, StringTable.ReadString(
                        2939));
            SharedInstanceHolder20.Call(this, new System.Windows.Forms.Padding(EmbeddedData.ReadInt(1360)));
            Holder056.Call(this, EmbeddedData.ReadInt(1364) != 0);
            SingletonHolder0263.Call(this, EmbeddedData.ReadInt(1368) != 0);
            SingletonHolder1333.Call(this, ((System.Windows.Forms.FormStartPosition)(EmbeddedData.ReadInt(1372))));
            Holder0382.Invoke(this, StringTable.ReadString(
                        2964));
            SingletonHolder0843.Call(this, new System.EventHandler(this.AboutBox_Load));
            SingletonHolder0892.Call(this, new System.Windows.Forms.KeyEventHandler(this.AboutBox_KeyDown));
            KeyPreviewSetter.Invoke(this.tableLayoutPanel, EmbeddedData.ReadInt(1376) != 0);
            Holder054.Invoke(this.tableLayoutPanel);
            SingletonHolder148.Invoke(this.logoPictureBox);
            KeyPreviewSetter.Call(this, EmbeddedData.ReadInt(1380) != 0);
        }
    }
}
