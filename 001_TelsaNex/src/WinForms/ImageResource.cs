/*
 * A component that holds one Image and disposes it along with itself, optionally registering
 * itself in a container when constructed.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace TelsaNex.WinForms {
    internal class ImageResource : Component {
		
        public ImageResource() {
            InitializeComponent();
        }

        public ImageResource(IContainer container) {
            container.Add(this);
            InitializeComponent();
        }
		
        /// <summary>
        /// The held image is disposed after the base dispose, so any code still using an image
        /// obtained from Image afterwards sees a disposed object.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
            
            if(disposing && _image != null) {
                _image.Dispose();
            }
        }
		
        #region Windows Form Designer generated code
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }
        #endregion

        [Category("Data")]
        public Image Image {
            get {
                return _image;
            }
            // Assigning replaces the reference without disposing the previous image, which the
            // caller must dispose.
            set {
                _image = value;
            }
        }
        
        private System.ComponentModel.IContainer components;
        private Image _image;
    }
}
