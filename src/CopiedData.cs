/*
 * Takes a read-only snapshot of clipboard contents, keyed by format name, and exposes it as an
 * IDataObject that raises a change event for its pinned flag. Each stored value passes through
 * Normalize, which checks it against a static list of weak references so that identical payloads
 * copied again reuse the earlier instance. The hash is fixed once at creation: it comes from the
 * text when there is any, and otherwise from the per-value hashes added together. Equals follows
 * the same split, so equal items hash alike. Streams and bitmaps are hashed and compared by their
 * bytes, not by reference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System;
using System.ComponentModel;
using System.Windows.Interop;
using System.IO;

namespace Clippy
{
	public class CopiedData : IDataObject, INotifyPropertyChanged
	{
		/// <summary>
		/// Format name to normalized payload; only the From factories fill it, since every SetData
		/// overload throws.
		/// </summary>
		Dictionary<string, object> mdicData = new Dictionary<string, object>();
		/// <summary>
		/// Plain text of the item; when set, it takes precedence over the dictionary for string
		/// lookups, hashing and equality.
		/// </summary>
		string					   msText;
		int						   mHashCode;
		bool					   _IsPinned;

		public bool IsPinned
		{
			get { return _IsPinned; }
			set
			{
				// Returning early makes PropertyChanged fire only on a real change.
				if (_IsPinned == value) return;
				_IsPinned = value;
				FirePropertyChangedEvent("IsPinned");
			}
		}

		public static CopiedData From(string psText)
		{
			var						  oCopiedData   = new CopiedData();
			oCopiedData.msText									= psText;
			// The text is stored under the format "Text" as well, so GetFormats and GetData see
			// it.
			oCopiedData.mdicData.Add("Text", Normalize(psText));
			oCopiedData.CalculateHashCode();
			return oCopiedData;
		}
		public static CopiedData From(IDataObject poDataObject)
		{
			var						  oCopiedData   = new CopiedData();
			// The text comes from ClipboardHelper rather than from poDataObject. It is trimmed
			// only if something remains, so "  a " becomes "a" while a whitespace-only string is
			// kept as it is.
			if (ClipboardHelper.ContainsText(TextDataFormat.Text))
			{
				string				  value			= ClipboardHelper.GetText(TextDataFormat.Text);
				if (value.Trim().Length > 0)
				{
					value = value.Trim();
				}
				oCopiedData.msText = value;
			}
			
			System.Diagnostics.Debug.WriteLine("");
			System.Diagnostics.Debug.WriteLine("##CopiedData.From");
			// With false, only the formats the data was actually placed in are listed, without
			// converted variants.
			string[] formats = poDataObject.GetFormats(false);
			bool bSymbolicLink = formats.Contains("SymbolicLink");
			foreach (string format in formats)
			{
				System.Diagnostics.Debug.WriteLine(format);
				if (format == "MetaFilePict") continue;
				if (format == "Biff5") continue;
				if (format == "SymbolicLink") continue;
				if (bSymbolicLink && (format == "Bitmap" || format == "EnhancedMetafile")) continue; //We need the SymbolicLink. Because without it InvalidThreadExceptions might occur!
				object oData = poDataObject.GetData(format);
				oCopiedData.mdicData.Add(format, Normalize(oData));	
			}
			// For a file drop, the path array is joined one path per line and stored under the
			// Text format, replacing any existing Text entry; msText is left unchanged.
			if (oCopiedData.mdicData.ContainsKey("FileNameW"))
			{
				//files
				string[] aFiles = (string[])oCopiedData.mdicData["FileNameW"];
				string value    = string.Join(Environment.NewLine, aFiles);
				oCopiedData.mdicData[DataFormats.Text] = value;
			}			
			// Runs after every entry is in place; nothing changes the dictionary later, so the
			// cached hash stays valid.
			oCopiedData.CalculateHashCode();
			return oCopiedData;
		}

		#region IDataObject implementation

		/// <summary>
		/// The indexer throws KeyNotFoundException for an absent format; autoConvert is ignored.
		/// </summary>
		public object GetData(string format, bool autoConvert)
		{
			return mdicData[format];
		}

		public object GetData(Type format)
		{
			if (format == typeof(string))
				if(msText != null)
					return msText;
			// First throws InvalidOperationException when no stored value's runtime type is
			// assignable to the requested type.
			return mdicData.Values.First(o => o != null && format.IsAssignableFrom(o.GetType()));

		}

		public object GetData(string format)
		{
			return mdicData[format];
		}

		public bool GetDataPresent(string format, bool autoConvert)
        {
            return mdicData.ContainsKey(format);
        }

        public bool GetDataPresent(Type format)
        {
			if (format == typeof(string))
				if (msText != null)
					return true;
            // Uses the same test as GetData(Type), so true here means that call will find a value.
            return mdicData.Values.Any(o=>o!=null && format.IsAssignableFrom(o.GetType()));
        }

        public bool GetDataPresent(string format)
        {
            return mdicData.ContainsKey(format);
        }

        public string[] GetFormats(bool autoConvert)
        {
            return mdicData.Keys.ToArray();
        }

        public string[] GetFormats()
        {
			return mdicData.Keys.ToArray();
        }

        public void SetData(string format, object data, bool autoConvert)
        {
            throw new NotImplementedException();
        }

        public void SetData(Type format, object data)
        {
            throw new NotImplementedException();
        }

        public void SetData(string format, object data)
        {
            throw new NotImplementedException();
        }

        public void SetData(object data)
        {
            throw new NotImplementedException();
        }

        #endregion

		public string Text
		{
			get
			{
				return msText;
			}
		}

		public override int GetHashCode()
		{
			return mHashCode;
		}
		/// <summary>
		/// Plain object instances are skipped because their hash is per instance and would make
		/// equal items hash differently. Example without text: a stream with bytes 1, 2, 3 adds 6
		/// to the total.
		/// </summary>
		public void CalculateHashCode()
		{
			if(!string.IsNullOrEmpty(this.Text))
			{
				this.mHashCode = this.Text.GetHashCode();
			}
			else
			{
				int nHashCode = 0;
				foreach (object oValue in mdicData.Values)
				{
					if (oValue == null) continue;
					if (oValue.GetType() == typeof(object)) continue; 
					nHashCode += GetHashCode(oValue);
				}

				mHashCode = nHashCode;
			}
		
		}
		/// <summary>
		/// Streams and bitmaps get content-based hashes; any other value uses its own GetHashCode.
		/// </summary>
		private static int GetHashCode(object oValue)
		{
			if (oValue is System.IO.MemoryStream)
				return GetHashCode((System.IO.MemoryStream)oValue);
			if (oValue is InteropBitmap)
				return GetHashCode((InteropBitmap)oValue);
			return oValue.GetHashCode();
		}
		/// <summary>
		/// A byte sum ignores order, so it only narrows candidates and Equals makes the exact
		/// check. Position is reset to 0 so later readers start at the beginning.
		/// </summary>
		static int GetHashCode(MemoryStream oMemoryStream)
		{
			int nHashCode = 0;
			int nValue = 0;
			oMemoryStream.Position = 0;
			while ((nValue = oMemoryStream.ReadByte()) != -1)
			{
				nHashCode += nValue;
			}
			oMemoryStream.Position = 0;

			return nHashCode;
		}
		/// <summary>
		/// Example: a 2×2 bitmap at 32 bits per pixel gives 128 bits, so 16 bytes, and a stride of
		/// (64 + 7) / 8 = 8 bytes per row.
		/// </summary>
		static int GetHashCode(InteropBitmap oInteropBitmap)
		{
			int nHashCode = 0;

			int nBitsPerPixel = oInteropBitmap.Format.BitsPerPixel; //e.g. 32

			int nWidth = oInteropBitmap.PixelWidth;
			int nImageBits = nWidth * oInteropBitmap.PixelHeight * nBitsPerPixel;
			int nImageBytes = nImageBits / 8;
			int nStride = (nWidth * nBitsPerPixel + 7) / 8;
			byte[] aBytes = new byte[nImageBytes];
			oInteropBitmap.CopyPixels(aBytes, nStride, 0);
			for (int i = 0; i < aBytes.Length; i++)
			{
				nHashCode += aBytes[i];
			}

			return nHashCode;
		}
		/// <summary>
		/// Pairs a weak reference with the hash taken when the object was registered, so lookups
		/// need not rehash live targets.
		/// </summary>
		struct ObjectReference
		{
			public readonly WeakReference Reference;
			public readonly int HashCode;
			public ObjectReference(object poObject)
			{
				this.Reference = new WeakReference(poObject);
				this.HashCode = CopiedData.GetHashCode(poObject);
			}
		}
		static HashSet<string> s_aDebugFormats = new HashSet<string>();
		static List<ObjectReference> s_aObjects = new List<ObjectReference>();
		/// <summary>
		/// Returns an earlier registered live object equal to poObject, or else registers poObject
		/// and returns it. Weak references let registered payloads still be collected when no item
		/// holds them.
		/// </summary>
		public static object Normalize(object poObject)
		{
			if (poObject == null) return null;
			int nHashCode = GetHashCode(poObject);

			// Walking backwards lets RemoveAt drop dead entries without shifting ones not yet
			// visited.
			for (int i = s_aObjects.Count - 1; i >= 0; i--)
			{
				ObjectReference oObjectReference = s_aObjects[i];
				if (!oObjectReference.Reference.IsAlive)
				{
					s_aObjects.RemoveAt(i);
				}
				object oTarget = oObjectReference.Reference.Target;
				if (oTarget == null) continue;
				// Comparing hashes first means the byte-level ObjectEquals runs only on likely
				// matches.
				if (oObjectReference.HashCode == nHashCode)
				{
					if(ObjectEquals(oTarget, poObject)) return oTarget;
				}
			}
			s_aObjects.Add(new ObjectReference(poObject));
			return poObject;
		}

		public override bool Equals(object obj)
		{
			var oCopiedData = obj as CopiedData;
			if(oCopiedData != null)
			{
				if (oCopiedData == this) return true;
				// When both items have text, the text alone decides, and other formats are
				// ignored.
				if (!string.IsNullOrEmpty(this.Text) && !string.IsNullOrEmpty(oCopiedData.Text)) return this.Text == oCopiedData.Text;
				if (this.mHashCode != oCopiedData.mHashCode) return false;
				string[] formatsOfOther = oCopiedData.GetFormats();
				string[] aFormats       = this.GetFormats();
				// The counts match and every format of the other item is present here, so both
				// items have the same set of format keys.
				if (formatsOfOther.Length != aFormats.Length) return false;
				foreach (string format in formatsOfOther)
				{
					if (!aFormats.Contains(format)) return false;
				}
				foreach (string format in formatsOfOther)
				{
					object valueOfOther = oCopiedData.GetData(format);
					object myValue      = this.GetData(format);
					if(!ObjectEquals(valueOfOther, myValue)) return false;
				}
				return true;					
			}
			return base.Equals(obj);
		}

		/// <summary>
		/// Lengths are compared first; the finally block resets both positions even on an early
		/// return.
		/// </summary>
		static bool Equals(MemoryStream oMemoryStreamA, MemoryStream oMemoryStreamB)
		{
			if (oMemoryStreamA.Length != oMemoryStreamB.Length) return false;
			try
			{
				oMemoryStreamA.Position = 0;
				oMemoryStreamB.Position = 0;
				while (true)
				{
					int nA = oMemoryStreamA.ReadByte();
					int nB = oMemoryStreamB.ReadByte();
					if (nA != nB) return false;
					// Both reads return -1 together only after every byte has matched.
					if (nA == -1) break;
				}
				return true;
			}
			finally
			{
				oMemoryStreamA.Position = 0;
				oMemoryStreamB.Position = 0;
			}
		}

		/// <summary>
		/// Size, DPI and pixel depth must match before pixels are compared; the pixel bytes are
		/// laid out with the same stride formula as the bitmap hash.
		/// </summary>
		static bool Equals(InteropBitmap oInteropBitmapA, InteropBitmap oInteropBitmapB)
		{
			if (oInteropBitmapA.PixelWidth != oInteropBitmapB.PixelWidth) return false;
			if (oInteropBitmapA.PixelHeight != oInteropBitmapB.PixelHeight) return false;
			if (oInteropBitmapA.DpiX != oInteropBitmapB.DpiX) return false;
			if (oInteropBitmapA.DpiY != oInteropBitmapB.DpiY) return false;
			if (oInteropBitmapA.Format.BitsPerPixel != oInteropBitmapB.Format.BitsPerPixel) return false;
			int nBitsPerPixel = oInteropBitmapA.Format.BitsPerPixel; //e.g. 32
			int nWidth        = oInteropBitmapA.PixelWidth;
			int nImageBits    = nWidth * oInteropBitmapB.PixelHeight * nBitsPerPixel;
			int nImageBytes   = nImageBits / 8;
			int nStride       = (nWidth * nBitsPerPixel + 7) / 8;
			byte[] aBytesA    = new byte[nImageBytes];
			oInteropBitmapA.CopyPixels(aBytesA, nStride, 0);
			byte[] aBytesB    = new byte[nImageBytes];
			oInteropBitmapB.CopyPixels(aBytesB, nStride, 0);
			for (int i = 0; i < aBytesA.Length; i++)
			{
				if (aBytesA[i] != aBytesB[i]) return false;
			}
			return true;
		}

		static bool ObjectEquals(object poObjectA, object poObjectB)
		{
			if (poObjectA == poObjectB) return true;
			if (poObjectA == null) return false;
			if (poObjectB == null) return false;
			// Two plain object instances count as equal, which matches their being skipped in
			// CalculateHashCode.
			if (poObjectA.GetType() == typeof(object) && poObjectB.GetType() == typeof(object)) return true;
			MemoryStream oMemoryStreamA = poObjectA as MemoryStream;
			if(oMemoryStreamA != null)
			{
				MemoryStream oMemoryStreamB = poObjectB as MemoryStream;
				if (oMemoryStreamB != null) return Equals(oMemoryStreamA, oMemoryStreamB);
			}

			var oInteropBitmapA = poObjectA as InteropBitmap;
			if (oInteropBitmapA != null)
			{
				var oInteropBitmapB = poObjectB as InteropBitmap;
				if (oInteropBitmapB != null) return Equals(oInteropBitmapA, oInteropBitmapB);
			}

			// Mixed types, such as a stream against a bitmap, fall through to ordinary object
			// equality.
			return object.Equals(poObjectA, poObjectB);
		}

		public ImageSource ImageSource
		{
			get
			{
				// The flag is set before converting, so the lookup happens once even when no
				// bitmap is present, and the result is cached.
				if (!mbLoadedImageSource)
				{
					mbLoadedImageSource = true;
					if (this.GetDataPresent(typeof(InteropBitmap)))
					{
						var oInteropBitmap = (InteropBitmap)this.GetData(typeof(InteropBitmap));
						_ImageSource = Helper.ToBitmapSource(oInteropBitmap);
					}
				}
				return _ImageSource;
			}
		}

		bool				        mbLoadedImageSource;
		ImageSource					_ImageSource;
		public string RichText
		{
			get
			{
				// Returns null rather than throwing when no Rtf format was captured.
				if (!this.GetDataPresent(DataFormats.Rtf)) return null;
				return (string)this.GetData(DataFormats.Rtf);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		void FirePropertyChangedEvent(string psPropertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(psPropertyName));
			}
		}
	}
}
