using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Drawing;
using System.IO;
using TELTATRO.AppKit;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.FramePluginKit;
using TELTATRO.MifKit;
using TELTATRO.MimicFlareIntegrationKit;
using TELTATRO.XmlFormatKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.XmlPageKit;
using TELTATRO.XmlTextKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultCompilerFrameKit
{
#pragma warning disable 1591
	public partial class FrameTargetCompiler : PrinterBasedTargetCompiler
	{
		protected override string ConvertFormat( string format, IBox box )
		{
			using( TokenCollection tc = TokenCollection.Create( format ) )
			{
				tc.Parse();
				StringBuilder sb = new StringBuilder();
				foreach( Token tok in tc.Tokens )
				{
					switch( tok.TokenType )
					{
						case TokenType.End:
							return sb.ToString();

						case TokenType.CommandSeparator:
							sb.Append( tok.Text );
							break;

						case TokenType.Text:
							sb.Append( tok.Text );
							break;

						case TokenType.Command:
							sb.Append( ParseCommand( tok, box ) );
							break;
					}
				}
				return sb.ToString();
			}
		}

		protected bool DoesContainAsian( string text )
		{
			for( int i = 0; i < text.Length; i++ )
				if( DrawInnerContext.GetLanguageSet( text[i] ) != LanguageSet.None )
					return true;
			return false;
		}

		protected bool DoesContainSymbol( string text )
		{
			for( int i = 0; i < text.Length; i++ )
			{
				int icode = text[i];

				// This is the same list as IsFMSymbol; any other character counts only if
				// FrameMaker maps it to a different code. A result of -1 means it has no mapping.
				if( icode == 0x2014 || icode == 0x2013
					|| icode == 0x2018 || icode == 0x2019
					|| icode == 0x201C || icode == 0x201D
					|| icode == 0x2021 || icode == 0x2011
					|| icode == 0x2122 || icode == 0x0060
					|| icode == 0x0027 || icode == 0x00A0
					|| icode == 0x20AC )
					return true;

				int gcode = MifCharCodeConverter.MapUnicode2FrameMaker( icode );
				if( gcode != -1 && gcode != icode )
					return true;
			}

			return false;
		}

		protected bool IsFM8Symbol( int icode )
		{
			if( icode == 0x2014
				|| icode == 0x2013
				|| icode == 0x2021
				|| icode == 0x2011
				|| icode == 0x00A0
				)
				return true;
			return false;
		}

		protected bool IsFMSymbol( int icode )
		{
			if( icode == 0x2014
				|| icode == 0x2013
				|| icode == 0x2018
				|| icode == 0x2019
				|| icode == 0x201C
				|| icode == 0x201D
				|| icode == 0x2021
				|| icode == 0x2011
				|| icode == 0x2122
				|| icode == 0x0060
				|| icode == 0x0027
				|| icode == 0x00A0
				|| icode == 0x20AC
				)
				return true;
			return false;
		}

		protected string FixWhitespace( string text )
		{
			// The whitespace needs to be collapsed before it hits this poing
			// If we don't fix the whitespace, non-whitespace characters get
			// inserted that destroy the intended spacing.

			StringBuilder sb = new StringBuilder( text );
			sb = sb.Replace( "\n", " " );
			sb = sb.Replace( "\t", " " );

			// The replace is repeated because one pass over "    " leaves "  ", so pairs are
			// halved until only single spaces remain.
			while( sb.ToString().Contains( "  " ) )
				sb = sb.Replace( "  ", " " );

			return sb.ToString();
		}

		protected int GetPageWidthInPixels()
		{
			List<string> dims = ( new StringList( this.mCurrentChapter.LookupDocumentString( "DPageSize", null ), ' ', false ) );

			// DPageSize must hold exactly two space-separated values, width then height; otherwise
			// an error is raised.
			if( dims.Count != 2 )
				throw new FrameCompilerException( "FrameTargetCompiler",
					LocalizedStrings.Get( 47, "Page size was not properly set for this output." ),
					100004 );

			Value val = new Value( dims[ 0 ] );
			Value right = new Value( this.mPageRightMargin );
			Value left = new Value( this.mPageLeftMargin );

			// The result is the page width minus both margins, measured in pixels at 100 dpi. A
			// DPageSize of "8.5in 11in" with 1in margins gives 850-100-100 = 650.
			return (int) ( val.GetPixelValue( 100 ) - right.GetPixelValue( 100 ) - left.GetPixelValue( 100 ) );
		}

		protected int GetPageHeightInPixels()
		{
			List<string> dims = ( new StringList( this.mCurrentChapter.LookupDocumentString( "DPageSize", null ), ' ', false ) );

			if( dims.Count != 2 )
				throw new FrameCompilerException( "FrameTargetCompiler",
					LocalizedStrings.Get( 47, "Page size was not properly set for this output." ),
					100004 );

			Value val = new Value( dims[ 1 ] );
			Value top = new Value( this.mPageTopMargin );
			Value bottom = new Value( this.mPageBottomMargin );

			return (int) ( val.GetPixelValue( 100 ) - top.GetPixelValue( 100 ) - bottom.GetPixelValue( 100 ) );
		}

		protected void InitAsianFont()
		{
			if( !mAsianFontInit )
			{
                if( !GraphicsHelper.TryGetAsianFontName(ref mAsianFontName) )
                {
					LogEntry log = new LogEntry();
					log.ErrorID = 100014;
					log.Subsystem = this.mSubsystemUIString;
					log.Message = string.Format( LocalizedStrings.Get( 49, "The font, {0}, was not found on the system. Asian characters will not display correctly in FrameMaker." ), mAsianFontName );
					this.LogWarning( log );
				}

				// This is set even when the font is missing, so the warning is logged only once
				// per compiler instance.
				mAsianFontInit = true;
			}
		}

		protected void OutputUnicodeText( string text )
		{
			if( DoesContainAsian( text ) )
				InitAsianFont();

			using( StringReader reader = new StringReader( text ) )
			{
				// The reader is walked by peeking, so each run loop stops before a character of a
				// different kind, which is then handled by the next outer pass. Symbols handled in
				// FM8 style are written on their own, between runs.
				int icode = reader.Peek();
				bool boWriteFont = false;

				while( icode != -1 )
				{
					if( IsFM8Symbol( icode ) )
					{
						OutputFM8Symbol( reader.Read() );
						icode = reader.Peek();
						continue;
					}
					else if( DrawInnerContext.GetLanguageSet( (char) icode ) != LanguageSet.None )
					{
						StringBuilder asian = new StringBuilder();
						// Runs of Asian characters are wrapped in a font change to the Asian font,
						// followed by an empty font that ends the override.
						while( DrawInnerContext.GetLanguageSet( (char) icode ) != LanguageSet.None )
						{
							asian.Append( (char) reader.Read() );

							// Peek more characters
							icode = reader.Peek();
							// Stopping at -1 is required here: peeking past the end yields -1, and
							// the cast to char would then be treated as ordinary text.
							if( icode == -1
								|| IsFM8Symbol( icode ) )
								break;
						}

						mCurrentParaLine.AppendFont( "" ).AddChild( "FFamily", this.mAsianFontName );
						boWriteFont = true;
						mCurrentParaLine.AppendUnicodeString( asian.ToString() );
						mCurrentParaLine.AppendFont( "" );
					}
					else
					{
						StringBuilder nonasian = new StringBuilder();
						while( DrawInnerContext.GetLanguageSet( (char) icode ) == LanguageSet.None )
						{
							nonasian.Append( (char) reader.Read() );

							// Peek more characters
							icode = reader.Peek();
							if( icode == -1
								|| IsFM8Symbol( icode ) )
								break;
						}

						mCurrentParaLine.AppendUnicodeString( nonasian.ToString() );
					}
				}

				// A final empty font is written once more if any Asian run occurred, so later text
				// falls back to the paragraph font.
				if( boWriteFont )
					mCurrentParaLine.AppendFont( "" );
			}
		}

		protected void OutputSymbolText( string text )
		{
			for( int i = 0; i < text.Length; i++ )
			{
				int icode = text[i];

				if( IsFMSymbol( icode ) )
					this.OutputFMSymbol( icode );
				else if( icode < 0x100 && icode > 0 )
					mCurrentParaLine.AppendString( MifCharCodeConverter.ToFrameMakerString( new string( text[i], 1 ) ) );
				else
				{
					int gcode = MifCharCodeConverter.MapUnicode2FrameMaker( icode );
					if( gcode == -1 || gcode == icode )
						mCurrentParaLine.AppendString( new string( text[i], 1 ) );
					else
					{
						mCurrentParaLine.AppendFont( "" ).AddChild( "FFamily", "Symbol" );
						mCurrentParaLine.AppendSymbolString( new string( (char) gcode, 1 ) );
						mCurrentParaLine.AppendFont( "" );
					}
				}
			}

			// A closing empty font always ends the text, even when no Symbol font change occurred.
			mCurrentParaLine.AppendFont( "" );
		}

		protected void OutputFM8Symbol( int icode )
		{
			if( icode == 0x00A0 )
				mCurrentParaLine.AddValueChild( "Char", "HardSpace" );
			else if( icode == 0x2014 )
				mCurrentParaLine.AddValueChild( "Char", "EmDash" );
			else if( icode == 0x2013 )
				mCurrentParaLine.AddValueChild( "Char", "EnDash" );
			else if( icode == 0x2021 )
				mCurrentParaLine.AddValueChild( "Char", "DoubleDagger" );
			else if( icode == 0x2011 )
				mCurrentParaLine.AddValueChild( "Char", "HardHyphen" );
		}

		protected void OutputFMSymbol( int icode )
		{
			if( icode == 0x20AC )				// FM 8 Displays the right glyph but doesn't have the code in his map, so use 
				mCurrentParaLine.AppendSymbolString( "õ " ); // FM 6's macron glyph and add a space
			else if( icode == 0x00A0 )
				mCurrentParaLine.AddValueChild( "Char", "HardSpace" );
			else if( icode == 0x2014 )
				mCurrentParaLine.AddValueChild( "Char", "EmDash" );
			else if( icode == 0x2013 )
				mCurrentParaLine.AddValueChild( "Char", "EnDash" );
			else if( icode == 0x2021 )
				mCurrentParaLine.AddValueChild( "Char", "DoubleDagger" );
			else if( icode == 0x2011 )
				mCurrentParaLine.AddValueChild( "Char", "HardHyphen" );
            else if( icode == 0x0060 || icode == 0x2018)        //opening single quote
                mCurrentParaLine.AppendString("Ô");
            else if (icode == 0x0027 || icode == 0x2019)        //closing single quote
                mCurrentParaLine.AppendString("Õ");
            else if( icode == 0x201C )        //opening double quote
                mCurrentParaLine.AppendString("Ò");
            else if( icode == 0x201D )         //closing double quote
                mCurrentParaLine.AppendString("Ó");
			else if( icode == 0x2122 )
				mCurrentParaLine.AppendString( "ª" );
		}

		protected string ParseCommand( Token token, IBox box )
		{
			// The command token is assumed to be wrapped in one delimiter on each side, e.g.
			// "{page}" becomes "page". Unknown commands return an empty string.
			string val = token.Text.Substring( 1, token.Text.Length - 2 );

			if( val == "chapnum" )
			{
				// Call the Frame variable that inserts Chapter Numbers
				return "<$chapnum>";
			}

			// Backwards compatibility elements
			else if( val == "volnum" )
			{
				// Call the Frame variable that inserts Volume Numbers
				return "<$volnum>";
			}

            else if (val.Equals("default"))
            {
                return "<Default  Font>";
            }

			else if( val.Equals( "filename" ) )
			{
				return "<$fullfilename>";
			}

			else if( val.Equals( "file" ) )
			{
				return "<$filename>";
			}

			else if( val.Equals( "paranum" ) )
			{
				return "<$paranum>";
			}

			else if( val.Equals( "paranumonly" ) )
			{
				return "<$paranumonly>";
			}

			else if( val.Equals( "para" ) || val.Equals( "paratext" ) )
			{
				return "<$paratext>";
			}

			else if( val.Equals( "page" ) )
			{
				return "<$pagenum>";
			}

			else if( val.Equals( "pageref" ) )
			{
				// The "on page " prefix comes from the language skin and falls back to the
				// localized default.
				return this.GetLanguageSkinProperty(
					Target.GetTargetLanguage( true ), "Formats/CrossReferenceOnPage", LocalizedStrings.Get( 50, "on page " ) )
					+ "<$pagenum>";
			}

			else if( val.Equals( "quote" ) )
			{
				return "\"";
			}

			return "";
		}

		private bool HasFormatAutoNumbering( string format )
		{
			if( format.Contains( "{b}" )
				|| format.Contains( "{i}" )
				|| format.Contains( "{u}" )
				|| format.Contains( "{bg" )
				|| format.Contains( "{color" )
				|| format.Contains( "{default}" )
				|| format.Contains( "{family" )
				|| format.Contains( "{size" )
				|| format.Contains( "{sub}" )
				|| format.Contains( "{sup}" ) )
				return true;
			return false;
		}

		private bool HasIncompatibleFormat( string format )
		{
			if( format.Contains( "{secnum" )
				|| format.Contains( "{S" )
				|| format.Contains( "{G" )
				|| format.Contains( "{C" )
				|| format.Contains( "{ext" )
				|| format.Contains( "{file" )
				|| format.Contains( "{filename" )
				|| format.Contains( "{path" )
				|| format.Contains( "{url" )
				|| format.Contains( "{page" )
				|| format.Contains( "{pagecount" )
				|| format.Contains( "{title" )
				)
				return true;

			// A prefix of a letter or digit and a colon at the start of the format, as in "S1:" or
			// "x:", is also treated as incompatible.
			if( format.StartsWith( "S" ) && format.Length > 2 && Char.IsLetterOrDigit( format[ 1 ] ) && format[ 2 ] == ':' )
				return true;
			if( format.StartsWith( "C" ) && format.Length > 2 && Char.IsLetterOrDigit( format[ 1 ] ) && format[ 2 ] == ':' )
				return true;
			if( format.StartsWith( "G" ) && format.Length > 2 && Char.IsLetterOrDigit( format[ 1 ] ) && format[ 2 ] == ':' )
				return true;
			if( format.Length > 2 && Char.IsLetterOrDigit( format[ 0 ] ) && format[ 1 ] == ':' )
				return true;

			return false;
		}

		protected void ProcessPendingAutoNumber()
		{
			if( mPendingAutoNumFormat != null )
			{
				// Only Before and Inline positions are written into the text; Inline adds a tab
				// after the number. Other positions keep their pending data.
				if( this.mPendingAutoNumPosition == CssAutoNumberPosition.Before
					|| this.mPendingAutoNumPosition == CssAutoNumberPosition.Inline )
				{
					if( mPendingAutoNumFont != null )
						mCurrentParaLine.AppendFont( mPendingAutoNumFont );

					string kind = mPendingAutoNumFormat;

					if( mPendingAutoNumPosition == CssAutoNumberPosition.Inline )
						kind = kind + "\t";

					mCurrentParaLine.AppendUnicodeString( kind );
					if( mPendingAutoNumFont != null )
						mCurrentParaLine.AppendFont( "" );

					// Clear out the data, we used it!
					mPendingAutoNumFormat = null;
					mPendingAutoNumFont = null;
					mPendingAutoNumPosition = CssAutoNumberPosition.None;
				}
			}
		}

		/// <summary>
		/// Creates a new color element for FrameMaker. Just to simplify the names, we are going to add a running
		/// prefix to this as well.
		/// </summary>
		/// <param name="color"></param>
		protected string AcquireColorName( Color color )
		{
			MifNode nodeColor = CreateColor( color );
			string strFoundName = FindEqualColor( nodeColor );

			if( strFoundName == null )
			{
				strFoundName = "CustomColor" + this.mColorId;
				++this.mColorId;

				MifNode nodeColorName = nodeColor.AquireChildByTagName( "ColorTag", true );
				nodeColorName.Value = strFoundName;
				nodeColorName.ValueType = TELTATRO.MifKit.ValueType.MifString;

				this.mBook.AddColor( strFoundName, nodeColor );
			}

			return strFoundName;
		}

		protected MifNode CreateColor( Color color )
		{
			double dbRed = color.R;
			double dbGreen = color.G;
			double dbBlue = color.B;

			dbRed /= 255;
			dbGreen /= 255;
			dbBlue /= 255;

			// RGB to CMYK: black is 1 minus the largest channel. For RGB (255,128,0): R=1,
			// G≈0.502, B=0, so K=0, C=0, M≈0.498, Y=1, written as 0.000000, 49.803922, 100.000000,
			// 0.000000.
			double dbBlack = Math.Min( 1 - dbRed, 1 - dbGreen );
			dbBlack = Math.Min( 1 - dbBlue, dbBlack );

			double dbCyan = ( 1 - dbRed - dbBlack ) / ( 1 - dbBlack );
			double dbMagenta = ( 1 - dbGreen - dbBlack ) / ( 1 - dbBlack );
			double dbYellow = ( 1 - dbBlue - dbBlack ) / ( 1 - dbBlack );

			// Pure black gives K=1, so each term is 0/0; NaN is replaced by 0 to write C=M=Y=0,
			// K=100.
			if( Double.IsNaN( dbCyan ) )
				dbCyan = 0;
			if( Double.IsNaN( dbMagenta ) )
				dbMagenta = 0;
			if( Double.IsNaN( dbYellow ) )
				dbYellow = 0;

			dbCyan *= 100;
			dbMagenta *= 100;
			dbYellow *= 100;
			dbBlack *= 100;

			this.mBook.AquireColorCatalog();

			MifNode nodeColor = this.mBook.CreateNode( "Color" );

			string strName = color.Name;

			if( strName == null )
				strName = "CustomColor" + this.mColorId;

			nodeColor.AddChild( "ColorTag", strName );
			nodeColor.AddValueChild( "ColorCyan", dbCyan.ToString( "0.000000" ) );
			nodeColor.AddValueChild( "ColorMagenta", dbMagenta.ToString( "0.000000" ) );
			nodeColor.AddValueChild( "ColorYellow", dbYellow.ToString( "0.000000" ) );
			nodeColor.AddValueChild( "ColorBlack", dbBlack.ToString( "0.000000" ) );

			return nodeColor;
		}

		/// <summary>
		/// Iterates through all of the color elements and returns a style that matches. It is important that the
		/// color name not be compared. We need to compare the body of the element.
		/// </summary>
		/// <param name="color"></param>
		/// <returns></returns>
		protected string FindEqualColor( MifNode color )
		{
			// To ensure we find a match, we need to take out the names!
			foreach( MifNode otherColor in this.mBook.AquireColorCatalog().ChildNodes )
			{
				// Both ColorTag nodes are detached so that only the colour values are compared;
				// they are put back at the front afterwards, and the catalog entry's
				// ColorAttribute children are moved to the end, so the catalog order changes but
				// not its content.
				MifNode nodeSourceColor1 = color.GetChildByTagName( "ColorTag" );
				MifNode nodeSourceColor2 = otherColor.GetChildByTagName( "ColorTag" );

				color.RemoveChild( nodeSourceColor1 );
				otherColor.RemoveChild( nodeSourceColor2 );

				List<MifNode> colorAttributes = new List<MifNode>();
				otherColor.CollectChildNodesByTagName( "ColorAttribute", colorAttributes );
				if( colorAttributes.Count > 0 )
					otherColor.RemoveChildNodesByTagName( "ColorAttribute" );

				// EqualSource runs with the names removed; returning before re-attaching would
				// leave the catalog colour without a tag, so the result is kept until both nodes
				// are restored.
				bool boResult = color.EqualSource( otherColor );

				color.PrependChild( nodeSourceColor1 );
				otherColor.PrependChild( nodeSourceColor2 );

				if( colorAttributes.Count > 0 )
				{
					foreach( MifNode v in colorAttributes )
						otherColor.AddChild( v );
				}

				// nodeSourceColor2 has already been re-attached, so the returned value is the
				// matching catalog colour's tag, not the new colour's name.
				if( boResult  )
					return nodeSourceColor2.Value;
			}

			return null;
		}

		protected string AcquireBulletFont( CssListStyleType listStyle )
		{
			string strFamily = null;
			string strName = null;

			if( listStyle == CssListStyleType.Circle )
			{
				strFamily = "Courier New";
				strName = "CircleBulletFont";
			}
			else if( listStyle == CssListStyleType.Square )
			{
				strFamily = "Wingdings";
				strName = "SquareBulletFont";
			}
			else if( listStyle == CssListStyleType.Disc )
			{
				strFamily = "Symbol";
				strName = "DiscBulletFont";
			}

			MifNode nodeFont = this.mBook.CreateNode( "Font" );
			nodeFont.AddChild( "FTag", strName );
			SetFontFamily( nodeFont, strFamily, true );

			// The bullet font is added only when no equal font exists, but its fixed name is
			// returned either way, even if the matching font has a different tag.
			if( this.FindEqualFont( nodeFont ) == null )

				this.mBook.AddFont( strName, nodeFont );

			return strName;
		}

		protected string AcquireFontName( IInheritedStyle boxStyle )
		{
			MifNode nodeNewFont = CreateFont( boxStyle );
			string strFoundName = FindEqualFont( nodeNewFont );

			if( strFoundName == null )
			{
				// Ensure that we can create a font name easily managed by
				// programs and users. Parameters of the name are:
				//
				// 1. We use the name of the tag, retrieved from the element
				// class attribute in the Mimic XML

				string strName = XmlNodeWrapper.GetAttributeString( boxStyle.Style.Element, "class", boxStyle.Style.Element.LocalName, true, null, true );

				int iCounter = 1;
				strFoundName = strName;
				// Suffixes start at 1, so a second distinct "note" font becomes "note_1", then
				// "note_2", until a free name is found.
				while( this.mBook.LookupFont( strFoundName ) != null )
					strFoundName = strName + "_" + ( iCounter++ );

				MifNode nodeFontName = nodeNewFont.AquireChildByTagName( "FTag", true );
				nodeFontName.Value = strFoundName;
				nodeFontName.ValueType = MifKit.ValueType.MifString;

				this.mBook.AddFont( strFoundName, nodeNewFont );
			}

			return strFoundName;
		}

		protected MifNode AddFont( IInheritedStyle boxStyle, string fontName )
		{
			MifNode nodeNewFont = CreateFont( boxStyle );
			MifNode nodeFontName = nodeNewFont.AquireChildByTagName( "FTag", true );
			nodeFontName.Value = fontName;
			nodeFontName.ValueType = MifKit.ValueType.MifString;

			this.mBook.AddFont( fontName, nodeNewFont );

			return nodeNewFont;
		}

		/// <summary>
		/// Creates a font tree present in a Mif element.
		/// </summary>
		/// <returns></returns>
		protected MifNode CreateFont( IInheritedStyle style )
		{
			MifNode nodeFont = this.mBook.CreateNode( "Font" );

			string strFontTag = XmlNodeWrapper.GetAttributeString( style.Style.Element, "class", style.Style.Element.Name, true, null, true );
			nodeFont.AddChild( "FTag", strFontTag );

			SetFont( nodeFont, style, false );

			return nodeFont;
		}

		/// <summary>
		/// Iterates the Font records in the mBook member to see if the font is already defined there.
		/// If it is, returns its tag, otherwise returns null.
		/// </summary>
		/// <param name="font"></param>
		/// <returns></returns>
		protected string FindEqualFont( MifNode font )
		{
			// To ensure we find a match, we need to take out the names!
			foreach( MifNode otherFont in this.mBook.AquireFontCatalog().ChildNodes )
			{
				// Do not try to equal where the lengths of the child nodes do not match. This avoids
				// a problem wehre we bind to the data of a font that is a sub-font of another font, thereby
				// giving us a false font match.
				if( font.ChildNodes.Count == otherFont.ChildNodes.Count )
				{
					// Take the font names out of the comparison.
					MifNode nodeSourceFont1 = font.GetChildByTagName( "FTag" );
					MifNode nodeSourceFont2 = otherFont.GetChildByTagName( "FTag" );

					font.RemoveChild( nodeSourceFont1 );
					otherFont.RemoveChild( nodeSourceFont2 );

					bool b = font.EqualSource( otherFont );

					// Tags are restored before returning so neither the candidate nor the catalog
					// font stays without its FTag.
					font.PrependChild( nodeSourceFont1 );
					otherFont.PrependChild( nodeSourceFont2 );

					if( b )
						return nodeSourceFont2.Value;
				}
			}

			return null;
		}

		protected void SetBold( MifNode parent, CssFontWeight w, bool allowLocalOverride )
		{
			if( CssHelpers.IsBoldFontWeight( w ) )
				parent.AddChild( "FWeight", "Bold" );
			else if( w == CssFontWeight.Normal
					|| ( allowLocalOverride && w == CssFontWeight.Inherit ) )
				parent.AddChild( "FWeight", "Regular" );
		}

		protected void SetColor( MifNode parent, Color color )
		{
			string colorTag = AcquireColorName( color );
			if( colorTag != null )
				parent.AddChild( "FColor", colorTag );
		}

		protected void SetFont( MifNode parent, IInheritedStyle style, bool allowLocalOverride )
		{
			CssComputedStyle fs = style.Style;

			string fontFam = GraphicsHelper.ConvertGenericFontFamily( fs.FontFamily1 );
			SetFontFamily( parent, fontFam, allowLocalOverride );

			SetFontSize( parent, style, allowLocalOverride );

			SetBold( parent, fs.FontWeight, allowLocalOverride );

			SetItalic( parent, fs.FontStyle, allowLocalOverride );

			SetFontCase( parent, fs, allowLocalOverride );

			SetUnderline( parent, fs.TextDecorationUnderline, allowLocalOverride );

			SetOverline( parent, fs.TextDecorationOverline, allowLocalOverride );

			SetLineThrough( parent, fs.TextDecorationLineThrough, allowLocalOverride );

			SetVerticalAlign( parent, fs.VerticalAlign, allowLocalOverride );

			// A colour is written only when it is set, or always when local override is allowed,
			// in which case an empty Color is also passed to AcquireColorName.
			if( allowLocalOverride || !fs.Color.IsEmpty )
				SetColor( parent, fs.Color );

			SetLetterSpacing( parent, style, allowLocalOverride );
		}

		protected void SetFontCase( MifNode parent, CssComputedStyle style, bool allowLocalOverride )
		{
			// If they set the variant to "small caps", we need to output something as a small cap in
			// FrameMaker.

			if( style.FontVariant == CssFontVariant.SmallCaps )
				parent.AddValueChild( "FCase", "FSmallCaps" );
			else
			{
				// Lower case text into FM
				if( style.TextTransform == CssTextTransform.Lowercase )
					parent.AddValueChild( "FCase", "FLowercase" );

				// Uppercase Text into FM
				else if( style.TextTransform == CssTextTransform.Uppercase )
					parent.AddValueChild( "FCase", "FUppercase" );

				// Empty output, use "as-typed"
				else if( style.FontVariant == CssFontVariant.Normal
					|| style.TextTransform == CssTextTransform.None
					|| ( allowLocalOverride && style.FontVariant == CssFontVariant.Inherit ) )
					parent.AddValueChild( "FCase", "FAsTyped" );
			}
		}

		protected void SetFontFamily( MifNode parent, string fontfam, bool allowLocalOverride )
		{
			if( fontfam != null )
			{
				// Only the first family of a comma list is kept; a leading comma (index 0) leaves
				// the string as it is.
				int i = fontfam.IndexOf( ',' );
				if( i > 0 )
					fontfam = fontfam.Substring( 0, i );

				parent.AddChild( "FFamily", fontfam );
			}
		}

		protected void SetFontSize( MifNode parent, IInheritedStyle style, bool allowLocalOverride )
		{
			// An explicit font-size writes the computed point size; without one, 12pt is written
			// only when local override is allowed.
			if( style.Style.LookupString( "font-size" ) != null )
				parent.AddValueChild( "FSize", string.Format( "{0} pt", style.FontSizePoints ) );
			else if( allowLocalOverride )
				parent.AddValueChild( "FSize", "12pt" );
		}

		/// <summary>
		/// Adds the italic modifier to a font definition object, which should be a font object.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="fontStyle"></param>
		protected void SetItalic( MifNode parent, CssFontStyle fontStyle, bool allowLocalOverride )
		{
			if( fontStyle == CssFontStyle.Italic )
				parent.AddChild( "FAngle", "Italic" );
			else if( fontStyle == CssFontStyle.Normal
					|| ( allowLocalOverride && fontStyle == CssFontStyle.Inherit ) )
				parent.AddChild( "FAngle", "Regular" );
		}

		protected void SetLetterSpacing( MifNode parent, IInheritedStyle style, bool allowLocalOverride )
		{
			Value v = style.Style.LetterSpacing;
			
			// Empty
			if( v == null )
			{
				if( allowLocalOverride )
					parent.AddValueChild( "FDW", "0.0%" );
				return;
			}

			// Letter spacing becomes a percentage of the font size. 1pt at 10pt gives 1*100/10 =
			// 10.0%.
			float coeff = v.GetPointValue();
			coeff *= 100;
			
			// Change to percent of font size.
			coeff /= style.FontSizePoints;

			parent.AddValueChild( "FDW", string.Format( "{0}%", Math.Round( coeff, 1 ) ) );
			return;
		}

		/// <summary>
		/// Setting for Font flag
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="d"></param>
		/// <param name="allowLocalOverride"></param>
		protected void SetLineThrough( MifNode parent, CssDecoration d, bool allowLocalOverride )
		{
			if( d == CssDecoration.Line )
				parent.AddChild( "FStrike", true );
			else if( d == CssDecoration.None
					|| ( allowLocalOverride && d == CssDecoration.Inherit ) )
				parent.AddChild( "FStrike", false );
		}

		/// <summary>
		/// Setting for Font flag
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="d"></param>
		/// <param name="allowLocalOverride"></param>
		protected void SetOverline( MifNode parent, CssDecoration d, bool allowLocalOverride )
		{
			if( d == CssDecoration.Line )
				parent.AddChild( "FOverline", true );
			else if( d == CssDecoration.None
					|| ( allowLocalOverride && d == CssDecoration.Inherit ) )
				parent.AddChild( "FOverline", false );
		}

		/// <summary>
		/// Setting for Font flag
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="d"></param>
		/// <param name="allowLocalOverride"></param>
		protected void SetUnderline( MifNode parent, CssDecoration d, bool allowLocalOverride )
		{
			if( d == CssDecoration.Line )
				parent.AddValueChild( "FUnderlining", "FSingle" );
			else if( d == CssDecoration.None
					|| ( allowLocalOverride && d == CssDecoration.Inherit ) )
				parent.AddValueChild( "FUnderlining", "FNoUnderlining" );
		}

		/// <summary>
		/// Setting for Font flag
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="v"></param>
		/// <param name="allowLocalOverride"></param>
		protected void SetVerticalAlign( MifNode parent, CssVerticalAlign v, bool allowLocalOverride )
		{
			if( v.Keyword == CssVerticalAlignKeyword.Super )
				parent.AddValueChild( "FPosition", "FSuperscript" );
			else if( v.Keyword == CssVerticalAlignKeyword.Sub )
				parent.AddValueChild( "FPosition", "FSubscript" );
			else if( allowLocalOverride && v.Keyword == CssVerticalAlignKeyword.Baseline )
				parent.AddValueChild( "FPosition", "FNormal" );
		}

		/// <summary>
		/// Creates either a new Pgf object or returns an old one that matches all of the parameters geven.
		/// </summary>
		/// <param name="box"></param>
		/// <returns></returns>
		protected string AcquirePgfName( IBox box )
		{
			string strStylesheet = CreateStylesheetPgf( box );
			// The local Pgf must be built after the stylesheet Pgf and before the page-break flag
			// is updated, because CreateLocalPgf both consumes and resets the pending break flag.
			CreateLocalPgf( box );

			// Only the flag is set here; CreateLocalPgf on the next paragraph turns it into a page
			// break before that paragraph.
			if( box.CachedStyle.Style.LookupString( "page-break-after" ) == "always" )
				this.mSetPageBreakBeforeOnNextParagraph = true;

			return strStylesheet;
		}

		/// <summary>
		/// Adds the formatting attributes of a style to a Pgf object. N.B.- this function
		/// does not determine if this is an old object or not. That is the responsibility of
		/// the caller.
		/// </summary>
		/// <param name="style"></param>
		/// <param name="pgfName"></param>
		protected void AddPgfFormat( IInheritedStyle style, string pgfName, bool createTabStop )
		{
			// Create a new PGF object, and give it our ID, font, and format.
			MifNode pgf = this.mBook.CreateNode( "Pgf" );

			pgf.AddChild( "PgfTag", pgfName );

			SetMargins( pgf, style );
			pgf.AddValueChild( "PgfLineSpacing", "Proportional" );

			SetAlignment( pgf, style.Style, style.TextAlign, true );

			MifNode pgfFont = pgf.AddChild( "PgfFont" );
			SetFont( pgfFont, style, true );

			SetPageBreaks( pgf, style.Style, true, false );
			SetAutoNumbering( pgf, style, true );
			// Hyphenation gets false here and true in the local Pgf; the flag differs between
			// stylesheet and local paragraph formats.
			SetHyphenation( pgf, style, false );

			// Create the leader tab stops for our indents
			if( createTabStop )
			{
				MifNode tabStop = pgf.AddChild( "TabStop" );

				Value offset = this.GetLeaderOffset( style );

				tabStop.AddValueChild( "TSX", offset.ToString() );

				string strLeaderFormat = this.GetLeaderFormat( style );
				tabStop.AddChild( "TSLeaderStr", strLeaderFormat );

				string strLeaderAlign = GetLeaderAlign( style );
				tabStop.AddValueChild( "TSType", strLeaderAlign ); //  "TSLeft" should always work.

				int iColumnCount = 1;

				// Special case for the column count. If a paragraph style is IX, use the index
				// page column count instead.
				if( pgfName.EndsWith( "IX" ) )
					iColumnCount = this.mIndexColumnCount;
                int iMcColumnCount = style.Style.LookupInt("mc-column-count", iColumnCount);

                // The leader offset is divided by the column count; every extra tab stop is placed
                // one share further to the right and 0.25 in to its left. For an offset of 300pt
                // over 3 columns: extra stops at 100-18=82pt and 200-18=182pt, after the first
                // stop at 300pt.
                float coeffTabStop = offset.GetPointValue(100) / iMcColumnCount;
                float iXTab = coeffTabStop;

                // For each further tab stop, we subtract an increment
                float incrementPoints = new Value(this.ConvertLengthToPoints("0.25 in")).GetPointValue(100);

				// Starting at x=1 makes a single column produce only the first tab stop.
				for( int x = 1; x < iMcColumnCount; ++x )
				{
					Value vXOffset = new Value( iXTab - incrementPoints, Unit.PointAbsolute );

					tabStop  = pgf.AddChild( "TabStop" );
					tabStop.AddValueChild( "TSX", vXOffset.ToString() );
					tabStop.AddChild( "TSLeaderStr", strLeaderFormat );
					tabStop.AddValueChild( "TSType", strLeaderAlign );

					iXTab += coeffTabStop;
				}

				// The first-line indent is set equal to the left indent so that leader lines do
				// not hang; PgfNumTabs is removed because the stops are now defined directly.
				Value valLeft = new Value( pgf.GetChildStringValue( "PgfLIndent", null ) );
				pgf.SetChildStringValue( "PgfFIndent", valLeft.ToString() );

				MifNode numTabs = pgf.GetChildByTagName( "PgfNumTabs" );
				if( numTabs != null )
					numTabs.Parent.RemoveChild( numTabs );
			}

			this.mBook.AddPgf( pgfName, pgf );
		}

		protected MifNode CreateLocalPgf( IBox box )
		{
			// We need to reparse the style for the element that is the source of the box.
			// This is because the style has been redefined to be a block element, and it needs to be inline.

			// So, we take the style, clone the element (to avoid damage), and pass that into the styling calculation.
			XmlNode tempNode = box.SourceElement.CloneNode( false );
			tempNode = XmlNodeWrapper.ReplaceName( tempNode, "dummy" );
			// The clone is renamed to "dummy" so the stylesheet resolves only its own attributes
			// and local style, not the rules bound to the real element name; CloneNode(false)
			// keeps the source tree untouched.
			CssComputedStyle source = box.Layout.Stylesheet.GetUncachedStyle( tempNode, tempNode, CssSkipLocalStyle.Neither );
			CssInheritedStyle patchedStyle = new CssInheritedStyle( source );

			// Create a new PGF object, and give it our ID, font, and format.
			MifNode pgf = this.mBook.CreateNode( "Pgf" );

			SetMargins( pgf, box.CachedStyle );
			SetAlignment( pgf, source, box.CachedStyle.TextAlign, false );

			// Add the default font information
			MifNode pgfFont = this.mCurrentChapter.CreateNode( "PgfFont" );
			SetFont( pgfFont, patchedStyle, false );
			if( pgfFont.ChildNodes.Count > 0 )
				pgf.AddChild( pgfFont );

			// If we need a page-break-before, set per-paragraph, followed on latent parameters.
			// This allows us to have a page-break-before follow a page-break-after

			SetPageBreaks( pgf, source,false, this.mSetPageBreakBeforeOnNextParagraph );

			// In case the page-break-after is set, set it here. (Fail to allow a page-break-after to occur)
			this.mSetPageBreakBeforeOnNextParagraph = false;

			if( source.LookupString( "page-break-after" ) == "always" )
				this.mSetPageBreakBeforeOnNextParagraph = true;

			// Add auto numbering, if we are allowed
			SetAutoNumbering( pgf, patchedStyle, false );

			// Add hyphenation and line breaking
			SetHyphenation( pgf, patchedStyle, true );

			// Only a Pgf override that actually received children is inserted; it goes at index 1
			// so it follows the paragraph's first child rather than leading it.
			if( pgf.ChildNodes.Count > 0 )
				this.mCurrentPara.InsertChild( 1, pgf );

			return pgf;
		}

		protected string CreateStylesheetPgf( IBox box )
		{
			CssInheritedStyle istyle = AcquireInheritedStyle( box, CssSkipLocalStyle.Paragraph );
			return CreateStylesheetPgf( istyle );
		}

		protected string CreateStylesheetPgf( IInheritedStyle iStyle )
		{
			string styleName = GetCandidateStyleName( iStyle );

			// Each style name is created once per run; later boxes with the same name reuse the
			// first definition even if their computed styles differ.
			if( !this.mCreatedPgfs.ContainsKey( styleName ) )
			{
				// Create a new PGF object, and give it our ID, font, and format.
				MifNode pgf = this.mBook.CreateNode( "Pgf" );

				pgf.AddChild( "PgfTag", styleName );
				pgf.AddValueChild( "PgfLineSpacing", "Proportional" );

				SetAlignment( pgf, iStyle.Style, iStyle.TextAlign, true );

				MifNode pgfFont = pgf.AddChild( "PgfFont" );
				SetFont( pgfFont, iStyle, true );

				SetPageBreaks( pgf, iStyle.Style, true, false );

				// The layout system already takes care of text indents, so we don't want to add
				// any extra indents.
				pgf.AddValueChild( "PgfFIndent", "0pt" );

				SetAutoNumbering( pgf, iStyle, true );
				SetHyphenation( pgf, iStyle, false );

				this.mBook.AddPgf( styleName, pgf );
				this.mCreatedPgfs[ styleName ] = pgf;
			}

			// We use this to ensure that heading headers actually reference a style - same as MVD does. Otherwise
			// you get broken paragraph tags.
			if( iStyle.Style.HeadingLevel > 0 )
				this.mTocHeadingStyles[ styleName ] = iStyle;
			return styleName;
		}

		protected string GetCandidateStyleName( IInheritedStyle iStyle )
		{
			XmlNode n = iStyle.Style.Element;
			string strName = n.Name;
			string strClass = XmlNodeWrapper.GetAttributeString( n, "class", null, true, null, true );

			if( strName.StartsWith( "TorbeTra:" ) )
				strName = strName.Substring( 9 );

			// A class attribute takes priority; list items without a class get their list type
			// appended to the name through AppendListType.
			if( !String.IsNullOrEmpty( strClass ) )
				strName = strName + "_" + strClass;

			else if( iStyle.Style.DisplayType == CssDisplayType.ListItem )
			{
				this.AppendListType( ref strName, iStyle.Style.ListStyleType );
			}
			return strName;
		}

	}
#pragma warning restore 1591
}
