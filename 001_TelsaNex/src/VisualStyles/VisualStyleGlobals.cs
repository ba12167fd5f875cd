/*
 * Holds one set of edge colours (light, highlight, shadow, dark shadow and fill) that visual style
 * drawing can read and overwrite between calls. A new instance starts from the current system
 * colours. Each property is a plain get/set over its own field, with no checks and no change
 * notification.
 */
using TelsaNex.Drawing;
using TelsaNex.UI;

namespace TelsaNex.VisualStyles {
	/// <summary>
	/// This class holds temporary strorage values for visual style printing
	/// because C# doesn't support static variables within a class/structure. 
	/// </summary>
	internal sealed class VisualStyleGlobals {
		// *************************** Private variables ***************
		private GDIColor _edgeLightColor;
		private GDIColor _edgeHighLightColor;
		private GDIColor _edgeShadowColor;
		private GDIColor _edgeDkShadowColor;
		private GDIColor _edgeFillColor;

		/// <summary>
		/// Each colour is copied from SystemColorCache only here, so later system colour changes do
		/// not reach an existing instance unless the properties are set again.
		/// </summary>
		public VisualStyleGlobals() {
			_edgeLightColor = SystemColorCache.Light3D;
			_edgeHighLightColor = SystemColorCache.ButtonHighLight;
			_edgeShadowColor = SystemColorCache.BtnShadow;
			_edgeDkShadowColor = SystemColorCache.DarkShadow3D;
			_edgeFillColor = SystemColorCache.ButtonFace;
		}

		/// <summary>
		/// Returns a fixed label, the same for every instance whatever colours it holds.
		/// </summary>
		public override string ToString() {
			return "GLOBALS";
		}

		// ***************************** Public properties ********
		/// <summary>
		/// Gets/Sets light edge color
		/// </summary>
		public GDIColor EdgeLightColor {
			get {
				return _edgeLightColor;
			}
			set {
				_edgeLightColor = value;
			}
		}

		/// <summary>
		/// Gets/Sets highlight edge color
		/// </summary>
		public GDIColor EdgeHighLightColor {
			get { return _edgeHighLightColor; }
			set {
				_edgeHighLightColor = value;
			}
		}

		/// <summary>
		/// Gets/Sets shodow edge color
		/// </summary>
		public GDIColor EdgeShadowColor {
			get {
				return _edgeShadowColor;
			}
			set {
				_edgeShadowColor = value;
			}
		}

		/// <summary>
		/// Gets/Sets dark shadow edge color
		/// </summary>
		public GDIColor EdgeDkShadowColor {
			get {
				return _edgeDkShadowColor;
			}
			set {
				_edgeDkShadowColor = value;
			}
		}

		/// <summary>
		/// Gets/Sets edge face/fill color
		/// </summary>
		public GDIColor EdgeFillColor {
			get {
				return _edgeFillColor;
			}
			set {
				_edgeFillColor = value;
			}
		}
	} // End class
} // End namespace
