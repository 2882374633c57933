/*
 * Hosts a COM barcode scanner control in a Windows Forms form and passes calls and events between
 * the two. AttachInterfaces stores the control's interface in ocx, and every public wrapper
 * forwards to it, throwing InvalidActiveXStateException while it is null. CreateSink connects an
 * AxScannerEventMulticaster to the control's event interface through a connection point. When the
 * control fires BarcodeArrive, the multicaster calls RaiseOnBarcodeArrive, which invokes the
 * handlers kept in eventBarcodeArrive. DetachSink undoes the connection, and exceptions in all
 * three hooks are swallowed.
 */
namespace AxSCANNERLib {
    
    
    /// <summary>
    ///  Windows Forms host for the Scanner ActiveX control.
    ///  Extends the base type System.Windows.Forms.AxHost.
    /// </summary>
    [System.Windows.Forms.AxHost.ClsidAttribute("{79ecff0b-2236-4a9f-839e-553aaf38e0d5}")]
    [System.ComponentModel.DesignTimeVisible(true)]
    [System.ComponentModel.DefaultEvent("BarcodeArrive")]
    public class AxScanner : System.Windows.Forms.AxHost {
        
        /// <summary>
        /// Stays null until AttachInterfaces succeeds, so the wrappers and CreateSink depend on
        /// that hook having run.
        /// </summary>
        private SCANNERLib._DScanner ocx;
        
        private AxScannerEventMulticaster eventMulticaster;
        
        /// <summary>
        /// Holds the connection point link made in CreateSink; DetachSink uses it to disconnect.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;
        
        /// <summary>
        /// Backing delegate for BarcodeArrive; it is null when there are no subscribers.
        /// </summary>
        private System.EventHandler eventBarcodeArrive;

        /// <summary>
        /// The CLSID passed here is the same one given in the ClsidAttribute on the class.
        /// </summary>
        public AxScanner() : 
                base("79ecff0b-2236-4a9f-839e-553aaf38e0d5") {
        }

        public event System.EventHandler BarcodeArrive {
            // Subscribes without a lock: the new list is built from a snapshot and stored only if
            // the field still holds that snapshot.
            add {
                System.EventHandler handler;
                System.EventHandler expected;
                handler = eventBarcodeArrive;
                do {
                    expected = handler;
                    System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(expected, value)));
                    // CompareExchange returns the value it found; if another thread changed the
                    // field after the snapshot, that value differs from expected and the loop
                    // retries with it, so neither update is lost.
                    handler = System.Threading.Interlocked.CompareExchange(ref eventBarcodeArrive, combined, expected);
                }
                while ((handler != expected));
            }
            // Unsubscribes with the same compare-and-retry loop as add.
            remove {
                System.EventHandler handler;
                System.EventHandler expected;
                handler = eventBarcodeArrive;
                do {
                    expected = handler;
                    // Delegate.Remove returns the list unchanged if value is not subscribed, and
                    // null once the last handler is removed.
                    System.EventHandler remaining = ((System.EventHandler)(System.Delegate.Remove(expected, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref eventBarcodeArrive, remaining, expected);
                }
                while ((handler != expected));
            }
        }
        
        /// <summary>
        /// Like each wrapper below, this checks ocx before making the call, so using the control
        /// before its interface is attached raises InvalidActiveXStateException rather than a null
        /// reference error.
        /// </summary>
        public virtual void Close() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Close", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Close();
        }
        
        public virtual int GetItemLength(short iItemIndex) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetItemLength", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetItemLength(iItemIndex);
        }
        
        /// <summary>
        /// The result comes straight from the control, with both arguments passed to it unchanged.
        /// </summary>
        public virtual string GetItemContent(short iItemIndex, int iItemLength) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetItemContent", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetItemContent(iItemIndex, iItemLength);
        }
        
        public virtual int GetErrorCode() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetErrorCode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetErrorCode();
        }
        
        public virtual bool Open(short iPortNumber) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Open", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.Open(iPortNumber);
        }
        
        public virtual short GetPortNumber() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetPortNumber", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetPortNumber();
        }
        
        public virtual void SetAttribute(string strPath, string strKey, string strAttribute, string strValue) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetAttribute", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAttribute(strPath, strKey, strAttribute, strValue);
        }
        
        protected override void CreateSink() {
            try {
                this.eventMulticaster = new AxScannerEventMulticaster(this);
                // Links the multicaster to the control's _DScannerEvents connection point using
                // ocx. If this throws, the catch leaves cookie unset and no BarcodeArrive events
                // reach the host.
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(SCANNERLib._DScannerEvents));
            }
            catch (System.Exception ) {
            }
        }
        
        protected override void DetachSink() {
            try {
                // Any exception is swallowed, including the one raised when no cookie was ever
                // created.
                this.cookie.Disconnect();
            }
            catch (System.Exception ) {
            }
        }
        
        protected override void AttachInterfaces() {
            try {
                // If the cast or GetOcx fails, ocx stays null and later wrapper calls throw
                // InvalidActiveXStateException.
                this.ocx = ((SCANNERLib._DScanner)(this.GetOcx()));
            }
            catch (System.Exception ) {
            }
        }
        
        internal void RaiseOnBarcodeArrive(object sender, System.EventArgs e) {
            // The null check skips raising when nobody has subscribed; the field is read once, so
            // a concurrent last unsubscribe between check and call can't null it.
            System.EventHandler handler = this.eventBarcodeArrive;
            if ((handler != null)) {
                handler(sender, e);
            }
        }
    }
    
    /// <summary>
    ///  Receives the control's events and forwards BarcodeArrive to the host.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxScannerEventMulticaster : SCANNERLib._DScannerEvents {
        
        /// <summary>
        /// The host whose RaiseOnBarcodeArrive receives each forwarded event.
        /// </summary>
        private AxScanner parent;
        
        public AxScannerEventMulticaster(AxScanner parent) {
            this.parent = parent;
        }
        
        public virtual void BarcodeArrive() {
            // The control's event carries no data, so handlers get empty EventArgs.
            // The host, not the multicaster, is passed as sender, so handlers see the form's
            // control.
            this.parent.RaiseOnBarcodeArrive(this.parent, new System.EventArgs());
        }
    }
}
