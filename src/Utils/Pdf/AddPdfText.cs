/*
 * Adds text overlays to existing PDF files and renders HTML into PDF. AddPdfTextSetting holds one
 * overlay's font, colors, anchor position, margins and shift in millimetres, and which pages it
 * goes on; it saves itself to and restores itself from a "Name=value;..." line by reflection.
 * AddPdfTextsWithSetting pairs line arrays with their settings. PdfUtils.writeToPdf opens the
 * source PDF, imports each page into a new document, asks every setting's CanAddOnPage whether it
 * applies to that page, and draws it through addTextOnPage, which takes the anchor from
 * GetXTextPosition and the line height and background box from GetXTextRectangle. htmlToPdf
 * renders HTML with HtmlRenderer at a page size parsed by setupPageSize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using TheArtOfDev.HtmlRenderer.PdfSharp;
using Quaretix.InShop.Utils.CSSParser;


namespace Quaretix.InShop.Utils.Pdf
{
	/*
		code is source of truth
		try keep this documentation in sync(!)

		PdfUtils
			htmlToPdf					- transforms HTML to PDF
			writeToPdf					- adds a text and techical data to a PDF file
	*/

	public class AddPdfTextSetting
	{
		/// <summary>
		/// Defaults used until a setter or ReadFromString replaces them: black text on a white
		/// background in Verdana 15.
		/// </summary>
		private Color _TextColor = Color.FromName("Black");
		private Color _BackgroundColor = Color.FromName("White");
		private Font _Font = new Font("Verdana", 15);

		protected const string POSITION_CAT = "Pozice";
		protected const string DESIGN_CAT = "Vzhled";
		protected const string PAGES_CAT = "\tStránky";   // tab to get first in sorted order

		#region "SIMPLIFIED SAVING"
		/// <summary>
		/// Color is not (de)serialized
		/// </summary>
		[Browsable(false)]
		protected string TextColor
		{
			get
			{
				return colorToStr(_TextColor);
			}
			set
			{
				_TextColor = colorFromString(value);
			}
		}

		/// <summary>
		/// String form of the background color; ToString and ReadFromString reach it because they
		/// include non-public properties, while BackgroundColor itself carries XmlIgnore and is
		/// skipped by both.
		/// </summary>
		[Browsable(false)]
		protected string BackColor
		{
			get
			{
				return colorToStr(_BackgroundColor);
			}
			set
			{
				_BackgroundColor = colorFromString(value);
			}
		}

		/// <summary>
		/// The setter rebuilds the font with the current family and style; the constructor it uses
		/// takes the size in points, matching SizeInPoints in the getter.
		/// </summary>
		[Browsable(false)]
		protected float FontSize
		{
			get
			{
				return this._Font.SizeInPoints;
			}
			set
			{
				this._Font = new Font(_Font.FontFamily, value, _Font.Style);
			}
		}

		/// <summary>
		/// Rebuilds the font under the new family name, keeping its current size and style.
		/// </summary>
		[Browsable(false)]
		protected string FontFamily
		{
			get
			{
				return this._Font.FontFamily.Name;
			}
			set
			{
				this._Font = new Font(value, this._Font.Size, this._Font.Style);
			}
		}

		[Browsable(false)]
		protected FontStyle FontStyle
		{
			get
			{
				return this._Font.Style;
			}
			set
			{
				this._Font = new Font(this._Font, value);
			}
		}
		#endregion


		#region "REAL PROPERTIES"
		/// <summary>
		/// The setter's FontStyle assignment replaces _Font with new Font(_Font, style), so the
		/// stored font is a fresh instance, not the object passed in.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(typeof(Font),"Verdana, 15pt")]
		[Category(DESIGN_CAT)]
		// http://msdn.microsoft.com/en-us/library/system.drawing.font.aspx
		public Font Font
		{
			get
			{
				return _Font;
			}
			set
			{
				_Font = value;
				FontStyle = _Font.Style;
			}
		}

		[Browsable(true)]
		[DisplayName("Počínaje stránkou")]
		[DefaultValue(1)]
		public int FirstPage
		{
			get
			{
				return _FirstPage;
			}
			set
			{
				// Values below 1 are raised to 1, so 0 or -3 both become 1; CanAddOnPage relies on
				// this 1-based value.
				_FirstPage = value;
				if (_FirstPage < 1)
					_FirstPage = 1;
			}
		}
		private int _FirstPage = 1;


		/// <summary>
		/// Shift is a PointF struct, so each setter builds a whole new point. Values are
		/// millimetres, converted by XUnit.FromMillimeter when drawing; Shift has XmlIgnore and is
		/// a struct, so it is saved and restored only through ShiftX and ShiftY.
		/// </summary>
		[Browsable(true)]
		[DisplayName("Posun horizontálně")]
		[DefaultValue(0)]
		[Category(POSITION_CAT)]
		public float ShiftX
		{
			get
			{
				return this.Shift.X;
			}
			set
			{
				this.Shift = new PointF(value, this.Shift.Y);
			}
		}

		[Browsable(true)]
		[DisplayName("Posun vertikálně")]
		[DefaultValue(0)]
		[Category(POSITION_CAT)]
		public float ShiftY
		{
			get
			{
				return this.Shift.Y;
			}
			set
			{
				this.Shift = new PointF(this.Shift.X, value);
			}
		}

		[Browsable(true)]
		[DisplayName("Barva textu")]
		[XmlIgnore]
		[DefaultValue(typeof(Color), "Black")]
		[Category(DESIGN_CAT)]
		public Color Color
		{
			get
			{
				return _TextColor;
			}
			set
			{
				_TextColor = value;
				// Round-trips the color through its CSS text, so the stored _TextColor is the
				// value ColorCssValue parses back and always matches TextColor.
				TextColor = colorToStr(value);
			}
		}

		private static string colorToStr(Color color)
		{
			ColorCssValue c = new ColorCssValue(color);
			return c.RawValue;
		}

		private static Color colorFromString(string cssColor)
		{
			ColorCssValue c = new ColorCssValue(cssColor);
			return c.Color;
		}

		/// <summary>
		/// When true, addTextOnPage fills a rectangle in BackgroundColor behind all lines before
		/// drawing the text.
		/// </summary>
		[Browsable(true)]
		[DisplayName("\tPozadí")]
		[TypeConverter(typeof(MyBoolTypeConverter))]
		[Category(DESIGN_CAT)]
		[DefaultValue(false)]
		public bool UseBackground
		{
			get;
			set;
		}

		[Browsable(true)]
		[DisplayName("Barva pozadí")]
		[XmlIgnore]
		[DefaultValue(typeof(Color), "White")]
		[Category(DESIGN_CAT)]
		public Color BackgroundColor
		{
			get
			{
				return _BackgroundColor;
			}
			set
			{
				_BackgroundColor = value;
			}
		}


		/// <summary>
		/// Chooses the branch in both GetXTextPosition and GetXTextRectangle; the three bottom
		/// positions also make addTextOnPage stack lines upward.
		/// </summary>
		[Browsable(true)]
		[DisplayName("\tPozice na stránce")]
		[DefaultValue(EnumAddTextPosition.CENTER)]
		[TypeConverter(typeof(MyEnumTypeConverter))]
		[Category(POSITION_CAT)]
		public EnumAddTextPosition Position
		{
			get;
			set;
		} = EnumAddTextPosition.CENTER;

		[Browsable(false)]
		[XmlIgnore]
		[Category(POSITION_CAT)]
		public PointF Shift
		{
			get;
			set;
		} = new PointF(0, 0);

		[Browsable(true)]
		[DisplayName("\tUmístit na stránky")]
		[DefaultValue(EnumAddTextOnPages.FIRST)]
		[TypeConverter(typeof(MyEnumTypeConverter))]
		public EnumAddTextOnPages OnPages
		{
			get;
			set;
		} = EnumAddTextOnPages.FIRST;

		/// <summary>
		/// Margins are millimetres and count only on the sides a position anchors to; CENTER
		/// ignores all four.
		/// </summary>
		[Browsable(true)]
		[DisplayName("Okraj-horní")]
		[DefaultValue(5.0f)]
		[Category(POSITION_CAT)]
		public float MarginTop
		{
			get;
			set;
		} = 5.0f;

		[Browsable(true)]
		[DisplayName("Okraj-levý")]
		[DefaultValue(5.0f)]
		[Category(POSITION_CAT)]
		public float MarginLeft
		{
			get;
			set;
		} = 5.0f;

		[Browsable(true)]
		[DisplayName("Okraj-pravý")]
		[DefaultValue(5.0f)]
		[Category(POSITION_CAT)]
		public float MarginRight
		{
			get;
			set;
		} = 5.0f;

		[Browsable(true)]
		[DisplayName("Okraj-spodní")]
		[DefaultValue(5.0f)]
		[Category(POSITION_CAT)]
		public float MarginBottom
		{
			get;
			set;
		} = 5.0f;

		#endregion


		#region "constructor, clone"
		/// <summary>
		/// Defaut constructor for serialization
		/// </summary>
		public AddPdfTextSetting()
		{}

		/// <summary>
		/// Create copy
		/// </summary>
		/// <param name="source"></param>
		public AddPdfTextSetting(AddPdfTextSetting source)
		{
			// Copies only public properties that are both readable and writable, so the protected
			// string forms are not copied directly; colors and font still arrive through Color,
			// BackgroundColor and Font, and Shift arrives both whole and through ShiftX and
			// ShiftY.
			PropertyInfo[] properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
			foreach (var p in properties)
			{
				if ((p.CanWrite) && (p.CanRead))
				{
					object value = p.GetValue(source);
					p.SetValue(this, value);
				}
			}
		}
		#endregion

		/// <summary>
		/// Create instance and read values from CSV ('line')
		/// </summary>
		/// <param name="line"></param>
		public AddPdfTextSetting(string line)
		{
			ReadFromString(line);
		}

		public void ReadFromString(string line)
		{
			// Each key is treated as a property name; keys that match no property are ignored.
			Dictionary<string, string> data = StaticFunctions.SplitLineToDictionary(line, ';');
			foreach (var propName in data.Keys)
			{
				// Matching ignores case and includes the protected properties, so "textcolor=..."
				// sets TextColor.
				var p = GetType().GetProperty(propName, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.NonPublic | BindingFlags.Instance);

				if (p != null)
				{
					var ignore = p.GetCustomAttribute<XmlIgnoreAttribute>();
					if (ignore == null)
					{
						// True for non-primitive, non-enum structs such as Color and PointF; those
						// are skipped, so only primitives, enums and reference types get converted
						// from text.
						bool isClass = (p.PropertyType.IsValueType && !p.PropertyType.IsPrimitive && !p.PropertyType.IsEnum);
						if (!isClass)
						{
							string strValue = data[propName];
							object value = StaticFunctions.ConvertToSystemType(strValue, p.PropertyType);
							p.SetValue(this, value);
						}
					}
				}
			}
		}

		public override string ToString()
		{
			string result = string.Empty;
			// Produces a line such as "FirstPage=1;ShiftX=0;...". Reflection order is not fixed,
			// but ReadFromString matches by name, so order does not matter.
			var allProps = GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (var p in allProps)
			{
				// Keeps readable value types and strings, minus Color; Font is a class and is
				// written only through FontFamily, FontSize and FontStyle.
				if (p.CanRead && ((!p.PropertyType.IsClass) || (p.PropertyType == typeof(string))) && (p.PropertyType != typeof(Color)))
				{
					var ignore = p.GetCustomAttribute<XmlIgnoreAttribute>();
					if (ignore == null)
					{
						bool isValueOrPrimitive = (p.PropertyType.IsValueType && !p.PropertyType.IsPrimitive && !p.PropertyType.IsEnum);
						if (isValueOrPrimitive)
						{
							// do not save
						}
						else
						{
							object pVal = p.GetValue(this);
							if (pVal != null)
							{
								// Uses the value's own ToString, so floats follow the current
								// culture's number format.
								string val = p.Name + "=" + pVal.ToString();
								// A separator is written only between entries, so the result has
								// no leading or trailing ';'.
								if (!string.IsNullOrEmpty(result))
									result += ";";
								result += val;
							}
						}
					}
				}
			}
			return result;
		}


		/// <summary>
		/// Return location and format for text
		/// </summary>
		/// <param name="page"></param>
		/// <returns></returns>
		internal Tuple<XPoint, XStringFormat> GetXTextPosition(PdfPage page)
		{
			XUnit x, y;
			x=y=0;
			// An unknown Position falls to the default branch and keeps the point (0, 0) with
			// centered alignment.
			XStringFormat stringFormat = XStringFormats.Center;

			// Settings are in millimetres while page sizes are in points; 5 mm becomes about 14.17
			// pt.
			XUnit mar_left = XUnit.FromMillimeter(MarginLeft);
			XUnit mar_top = XUnit.FromMillimeter(MarginTop);
			XUnit mar_right = XUnit.FromMillimeter(MarginRight);
			XUnit mar_bottom = XUnit.FromMillimeter(MarginBottom);
			XUnit shiftX = XUnit.FromMillimeter(Shift.X);
			XUnit shiftY = XUnit.FromMillimeter(Shift.Y);

			// The point is the anchor the string format aligns to. For an A4 page 595 pt wide,
			// TOPRIGHT with 5 mm margins and no shift gives x = 595 - 14.17 ≈ 580.8, and Far
			// alignment ends the text there.
			switch (Position)
			{
				case EnumAddTextPosition.CENTER:
				{
					x = (XUnit)(page.Width / 2 + shiftX);
					y = (XUnit)(page.Height / 2 + shiftY);
					stringFormat = XStringFormats.Center;
					break;
				}
				case EnumAddTextPosition.TOPLEFT:
				{
					x = shiftX + mar_left;
					y = shiftY + mar_top;
					stringFormat = XStringFormats.TopLeft;
					break;
				}
				case EnumAddTextPosition.TOPMIDDLE:
				{
					x = (XUnit)(page.Width / 2 + shiftX);
					y = shiftY + mar_top;
					stringFormat = new XStringFormat();
					stringFormat.Alignment = XStringAlignment.Center;
					stringFormat.LineAlignment = XLineAlignment.Near;
					break;
				}
				case EnumAddTextPosition.TOPRIGHT:
				{
					x = (XUnit)(page.Width + shiftX - mar_right);
					y = shiftY + mar_top;
					stringFormat = new XStringFormat();
					stringFormat.Alignment = XStringAlignment.Far;
					break;
				}
				case EnumAddTextPosition.BOTTOMLEFT:
				{
					x = shiftX + mar_left;
					y = (XUnit)(page.Height + shiftY - mar_bottom);
					stringFormat = new XStringFormat();
					stringFormat.Alignment = XStringAlignment.Near;
					stringFormat.LineAlignment = XLineAlignment.Far;
					break;
				}
				case EnumAddTextPosition.BOTTOMMIDDLE:
				{
					x = (XUnit)(page.Width / 2 + shiftX);
					y = (XUnit)(page.Height + shiftY - mar_bottom);
					stringFormat = XStringFormats.BottomCenter;
					stringFormat.LineAlignment = XLineAlignment.Far;
					break;
				}
				case EnumAddTextPosition.BOTTOMRIGHT:
				{
					x = (XUnit)(page.Width + shiftX - mar_right);
					y = (XUnit)(page.Height + shiftY - mar_bottom);
					stringFormat = new XStringFormat();
					stringFormat.Alignment = XStringAlignment.Far;
					stringFormat.LineAlignment = XLineAlignment.Far;
					break;
				}
				default:
				{
					break;
				}
			}
			XPoint pos = new XPoint(x, y);
			Tuple<XPoint, XStringFormat> result = new Tuple<XPoint, XStringFormat>(pos, stringFormat);
			return result;
		}

		/// <summary>
		/// Gives the box the text occupies: its width is the measured width of 'text' and its
		/// height is one line height times 'lines'; the corner follows the same anchors as
		/// GetXTextPosition.
		/// </summary>
		internal XRect GetXTextRectangle(PdfPage page, XGraphics gfx, string text, XFont font, int lines = 1)
		{
			XUnit mar_left = XUnit.FromMillimeter(MarginLeft);
			XUnit mar_top = XUnit.FromMillimeter(MarginTop);
			XUnit mar_right = XUnit.FromMillimeter(MarginRight);
			XUnit mar_bottom = XUnit.FromMillimeter(MarginBottom);
			XUnit shiftX = XUnit.FromMillimeter(Shift.X);
			XUnit shiftY = XUnit.FromMillimeter(Shift.Y);

			// only to get box size!
			XSize textSize = gfx.MeasureString(text, font);   
			XUnit squareT, squareL;
			squareT = squareL=0;
			squareL = shiftX;
			XUnit squareW = (XUnit)textSize.Width;
			squareT = (XUnit)Shift.Y;
			XUnit squareH = (XUnit)(textSize.Height * lines);

			XUnit pw = page.Width;
			XUnit ph = page.Height;
			// Middle positions subtract half the box width; for example, pw 595 and width 100 give
			// a left edge of 247.5 with no shift.
			switch (Position)
			{
				case EnumAddTextPosition.CENTER:
				{
					squareL = (XUnit)(pw/2 + shiftX - squareW/2);
					squareT = (XUnit)(ph/2 + shiftY - squareH/2);
					break;
				}
				case EnumAddTextPosition.TOPLEFT:
				{
					squareL = mar_left + shiftX;
					squareT = mar_top + shiftY;
					break;
				}
				case EnumAddTextPosition.TOPMIDDLE:
				{
					squareL = (XUnit)(pw/2 + shiftX - squareW/2);
					squareT = mar_top + shiftY;
					break;
				}
				case EnumAddTextPosition.TOPRIGHT:
				{
					squareL = (XUnit)(pw + shiftX - squareW - mar_right);
					squareT = mar_top + shiftY;
					break;
				}
				case EnumAddTextPosition.BOTTOMLEFT:
				{
					squareL = mar_left + shiftX;
					squareT = (XUnit)(ph + shiftY - squareH - mar_bottom);
					break;
				}
				case EnumAddTextPosition.BOTTOMMIDDLE:
				{
					squareL = (XUnit)(pw/2 + shiftX - squareW/2);
					squareT = (XUnit)(ph + shiftY - squareH - mar_bottom);
					break;
				}
				case EnumAddTextPosition.BOTTOMRIGHT:
				{
					squareL = (XUnit)(pw + shiftX - squareW - mar_right);
					squareT = (XUnit)(ph + shiftY - squareH - mar_bottom);
					break;
				}
				default:
				{
					break;
				}
			}
			XRect res = new XRect(squareL, squareT, squareW, squareH);
			return res;
		}

		/// <summary>
		/// Should be text added for page pageIndex
		/// </summary>
		/// <param name="pageIndex"></param>
		/// <param name="pageCount"></param>
		/// <returns></returns>
		internal bool CanAddOnPage(int pageIndex, int pageCount)
		{
			// FirstPage is 1-based and pageIndex is 0-based, so FirstPage 2 becomes 1.
			int firstPage = FirstPage-1;

			switch (OnPages)
			{
				case EnumAddTextOnPages.FIRST:
				{
					// Matches one page only; if FirstPage is beyond the page count, no page gets
					// the text.
					bool result = pageIndex == firstPage;
					return result;
				}
				case EnumAddTextOnPages.LAST:
				{
					// Ignores FirstPage and matches only the last page.
					bool result = pageIndex >= (pageCount-1);
					return result;
				}
				case EnumAddTextOnPages.EACH:
				{
					bool result = pageIndex >= firstPage;
					return result;
				}
				case EnumAddTextOnPages.EACHSECOND:
				{
					// With FirstPage 2, indices 1, 3, 5 match, which are the 2nd, 4th and 6th
					// pages.
					bool allowed = (((pageIndex - firstPage) % 2) == 0);
					bool result = (pageIndex >= firstPage) && allowed;
					return result;
				}
				default:
				{
					return false;
				}	
			}
		}
	}


	/// <summary>
	/// Each entry pairs the lines to draw with the setting that places them; writeToPdf tests every
	/// entry against every page.
	/// </summary>
	public class AddPdfTextsWithSetting : List<Tuple<string[], AddPdfTextSetting>>
	{
		/// <summary>
		/// Create instance
		/// </summary>
		public AddPdfTextsWithSetting()
		{ }

		/// <summary>
		/// Create instance with copy of values from 'source'
		/// </summary>
		public AddPdfTextsWithSetting(AddPdfTextsWithSetting source)
		{
			foreach (var sourceItem in source)
			{
				var textToAdd = sourceItem.Item1;
				// Settings are cloned through the copy constructor, while the string arrays are
				// shared with 'source'.
				var setting = new AddPdfTextSetting(sourceItem.Item2);
				this.Add(textToAdd, setting);
			}
		}

		public AddPdfTextsWithSetting(string[] textToAdd, AddPdfTextSetting setting)
		{
			Add(textToAdd, setting);
		}

		public void Add(string[] textToAdd, AddPdfTextSetting setting)
		{
			Tuple<string[], AddPdfTextSetting> item = new Tuple<string[], AddPdfTextSetting>(textToAdd, setting);
			this.Add(item);
		}

		/// <summary>
		/// Add text which can/will be locater per 'setting'
		/// </summary>
		/// <param name="textToAdd"></param>
		/// <param name="setting"></param>
		public void Add(string textToAdd, AddPdfTextSetting setting)
		{
			// "\r\n" is turned into "\n" first so a Windows line break yields one split; '|' also
			// starts a new line, so "A|B\r\nC" gives "A", "B", "C".
			string[] textArray = textToAdd.Replace("\r\n", "\n").Split(new char[] { '\r', '\n', '|' });
			Add(textArray, setting);
		}
	}




	public static class PdfUtils
	{
		/// <summary>
		/// Builds the HtmlRenderer page setup: a PdfSharp PageSize name, optionally with a leading
		/// '-' for landscape, or "WIDTHxHEIGHT" in millimetres.
		/// </summary>
		private static TheArtOfDev.HtmlRenderer.PdfSharp.PdfGenerateConfig setupPageSize(string pageSize)
		{
			TheArtOfDev.HtmlRenderer.PdfSharp.PdfGenerateConfig config = new TheArtOfDev.HtmlRenderer.PdfSharp.PdfGenerateConfig();

			if (String.IsNullOrEmpty(pageSize))
				pageSize = "A4";

			// known PageSizes are usually used for page width > height (... pageSize = "A4" + "landscape") ... but this parameter can be also negative; negative page size is automatically inverted
			PageSize knownPageSize;
			bool negativeSize = false;
			if (pageSize.StartsWith("-"))
			{
				pageSize = pageSize.Substring(1);
				negativeSize = true;
			}

			// Enum.TryParse is case-sensitive here, so "a4" fails and falls through to the
			// millimetre parsing.
			if (Enum.TryParse(pageSize, out knownPageSize))
			{
				config.PageSize = knownPageSize;
				if (negativeSize)
					config.PageOrientation = PageOrientation.Landscape;
			}
			else
			{
				// try get page size as width x height in mm
				int width = 210;
				int height = 297;
				// Empty only when the input was just "-", which leaves the 210x297 defaults.
				if (!String.IsNullOrEmpty(pageSize))
				{
					// "120x60" gives 120 by 60 mm; unparsable or non-positive parts fall back to
					// 210 or 297 separately. A leading '-' has no effect in this branch.
					string[] size = StaticFunctions.SplitNameValue(pageSize, 'x');
					width = StaticFunctions.ConvertToInt(size[0], 210);
					if (width <= 0)
						width = 210;
					height = StaticFunctions.ConvertToInt(size[1], 297);
					if (height <= 0)
						height = 297;
				}
				XSize manualSize = TheArtOfDev.HtmlRenderer.PdfSharp.PdfGenerateConfig.MilimitersToUnits(width, height);
				config.ManualPageSize = manualSize;
			}
			return config;
		}

		/// <summary>
		/// Generate final PDF from HTML source
		/// <param name="htmlSource">valid HTML snippet ... "&lt;html&gt; .... &lt;/html&gt;"</param>
		/// <param name="pageSize">A4 or empty, A4 + Landscape, 120x60 (mm)</param>
		/// <returns></returns>
		public static byte[] htmlToPdf(string htmlSource, string pageSize)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				TheArtOfDev.HtmlRenderer.PdfSharp.PdfGenerateConfig config = setupPageSize(pageSize);

				// The document is saved into the memory stream and the bytes are copied out before
				// both usings dispose their objects.
				using (PdfSharp.Pdf.PdfDocument pdf = TheArtOfDev.HtmlRenderer.PdfSharp.PdfGenerator.GeneratePdf(htmlSource, config))
				{ 
					pdf.Save(stream);
					return stream.ToArray();
				}
			}
		}

		/// <summary>
		/// Add text to PDF (in one font size)
		/// </summary>
		/// <param name="pdfFile"></param>
		/// <param name="textToAdd"></param>
		/// <returns></returns>
		public static byte[] writeToPdf(string pdfFile, string textToAdd, AddPdfTextSetting setting)
		{
			// Splits only on line breaks; unlike AddPdfTextsWithSetting.Add(string, ...), '|'
			// stays in the text.
			string[] myStringArray = textToAdd.Replace("\r\n", "\n").Split(new char[] { '\r', '\n' });
			return writeToPdf(pdfFile, myStringArray, setting);
		}

		/// <summary>
		/// Add some texts to PDF (using ONE font size and Location!)
		/// </summary>
		/// <param name="pdfFile"></param>
		/// <param name="textToAdd"></param>
		/// <returns></returns>
		public static byte[] writeToPdf(string pdfFile, string[] textToAdd, AddPdfTextSetting setting)
		{
			AddPdfTextsWithSetting texts = new AddPdfTextsWithSetting(textToAdd, setting);
			return writeToPdf(pdfFile, texts);
		}

		/// <summary>
		/// Add more texts per settings
		/// </summary>
		/// <param name="pdfFile"></param>
		/// <param name="textsWithSetting"></param>
		/// <returns></returns>
		public static byte[] writeToPdf(string pdfFile, AddPdfTextsWithSetting textsWithSetting)
		{
			// Import mode only allows pages to be copied into another document, so each page is
			// imported into newDoc and drawn on there.
			using (PdfDocument mergeDoc = PdfReader.Open(pdfFile, PdfDocumentOpenMode.Import))
			{
				using (PdfDocument newDoc = new PdfDocument())
				{
					int pageCount = mergeDoc.Pages.Count;
					for (int i = 0; i < pageCount; i++)
					{
						PdfPage page = newDoc.AddPage(mergeDoc.Pages[i]); // page to edit

						XPdfFontOptions xFontOptions = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Default); // PDF, font properties
						using (XGraphics gfx = XGraphics.FromPdfPage(page)) // page renderer
						{
							// Entries are drawn in list order, so later texts overlay earlier ones
							// on the same page.
							foreach (var oneText in textsWithSetting)
							{
								string[] textToAdd = oneText.Item1;
								AddPdfTextSetting setting = oneText.Item2;

								// can we add text on current page
								bool canAddOnPage = setting.CanAddOnPage(i, pageCount);
								if (canAddOnPage)
								{
									addTextOnPage(page, xFontOptions, gfx, textToAdd, setting);
								}
							}
						}
					}
					// The returned bytes hold every imported page, changed or not.
					using (MemoryStream outStream = new MemoryStream())
					{
						newDoc.Save(outStream); // new PDF contains modified pages
						return outStream.ToArray();
					}
				}
			}
		}

		private static void addTextOnPage(PdfPage pp, XPdfFontOptions xFontOptions, XGraphics gfx, string[] textToAdd, AddPdfTextSetting setting)
		{
			double fs = setting.Font.Size;
			// Reuses the size value with GraphicsUnit.World so the XFont is built at that many
			// drawing units.
			Font gdiFont = new Font(setting.Font.FontFamily.Name, (float)fs, setting.Font.Style, GraphicsUnit.World);
			XFont font = new XFont(gdiFont, xFontOptions);

			Tuple<XPoint, XStringFormat> xLoc = setting.GetXTextPosition(pp);
			XPoint pos = xLoc.Item1;
			XStringFormat stringFormat = xLoc.Item2;

			// The longest line is picked by character count, not measured width; an empty array
			// throws here on textToAdd[0].
			string longestText = textToAdd[0];
			foreach (var ttt in textToAdd)
			{
				if (ttt.Length > longestText.Length)
					longestText = ttt;
			}
			double height = 0;
			// With the default lines = 1 the rectangle's height is one line, used as the step
			// between lines.
			XRect lbl = setting.GetXTextRectangle(pp, gfx, longestText, font);
			height = lbl.Height;

			// For a vertically centered format the first line is raised by half the extra lines; 3
			// lines of height 20 start 20 above the anchor, so the middle line sits on it.
			if ((stringFormat.LineAlignment == XLineAlignment.Center) && (textToAdd.Length > 1))
			{
				pos = new XPoint(pos.X, pos.Y - height * (textToAdd.Length - 1) / 2);
			}


			if (setting.UseBackground)
			{
				// The box covers all lines, is enlarged by 3 units on each side, and is filled
				// before the text so the text stays on top.
				XRect net = setting.GetXTextRectangle(pp, gfx, longestText, font, textToAdd.Length);
				net.Inflate(3, 3);

				XColor colB = XColor.FromArgb(setting.BackgroundColor.A, setting.BackgroundColor.R, setting.BackgroundColor.G, setting.BackgroundColor.B);
				XBrush brushB = new XSolidBrush(colB);
				gfx.DrawRectangle(brushB, net);
			}

			XColor color = XColor.FromArgb(setting.Color.A, setting.Color.R, setting.Color.G, setting.Color.B);
			XBrush brush = new XSolidBrush(color);

			List<string> list = new List<string>(textToAdd);
			int direction = 1;
			// Bottom anchors must hold the last line, so the lines are drawn reversed while moving
			// up: for A, B, C, C is drawn at y, B at y - h, A at y - 2h, keeping top-to-bottom
			// order.
			if ((setting.Position == EnumAddTextPosition.BOTTOMLEFT) ||
				(setting.Position == EnumAddTextPosition.BOTTOMMIDDLE) ||
				(setting.Position == EnumAddTextPosition.BOTTOMRIGHT))
			{
				// revert direction
				direction = -1;
				list.Reverse();
			}
			foreach (var ss in list)
			{
				gfx.DrawString(ss, font, brush, pos, stringFormat);
				pos = new XPoint(pos.X, pos.Y + direction * height);
			}
			// The GDI font is disposed only after all drawing with the XFont built from it is
			// done.
			gdiFont.Dispose();
		}
	}


}
