/*
 * Converts between the active Navisworks document's length units, a unit name held in the plugin's
 * common settings, metres and centimetres, and returns the result as a multiplication factor. Each
 * public method reads the document's Units enum or the settings unit string through the small
 * static helpers below. It then picks a constant from a switch or from an if-else chain of
 * lookup-string comparisons. ResolveSettingsUnitScale does both lookups and multiplies metres per
 * document unit by a factor for the settings unit. Every public method writes its result into the
 * shared scale field before returning it.
 */
using System.Runtime.CompilerServices;
using Autodesk.Navisworks.Api;
using ProductSettings;
using ResourceStrings;

namespace UnitConversion
{
	/// <summary>
	/// Keeps no document reference, so each call reads the active document and the settings again
	/// and follows whichever document is active at that moment.
	/// </summary>
	internal class UnitScaleConverter
	{
		/// <summary>
		/// Holds only the latest result, and each public method resets it to 1.0 first, so no call
		/// depends on an earlier one.
		/// </summary>
		private double scale;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UnitScaleConverter()
		{
			this.scale = 1.0;
		}

		// Metres per unit of the active document.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public double GetScaleFromUnitEnum()
		{
			this.scale = 1.0;
			// These factors are metres per document unit: for Feet, 10 ft * 0.3048 = 3.048 m.
			Units units = GetDocumentUnits(GetActiveDocument());
			switch (units)
			{
			case Units.Meters:
				this.scale = 1.0;
				break;
			case Units.Centimeters:
				this.scale = 0.01;
				break;
			case Units.Millimeters:
				this.scale = 0.001;
				break;
			case Units.Feet:
				this.scale = 0.3048;
				break;
			case Units.Inches:
				this.scale = 0.0254;
				break;
			case Units.Yards:
				this.scale = 0.9144;
				break;
			case Units.Kilometers:
				this.scale = 1000.0;
				break;
			case Units.Miles:
				this.scale = 1609.34;
				break;
			case Units.Micrometers:
				this.scale = 1e-06;
				break;
			case Units.Mils:
				this.scale = 2.54e-05;
				break;
			case Units.Microinches:
				this.scale = 2.54e-08;
				break;
			// Any Units value not listed gives 1.0, the same factor as Meters.
			default:
				this.scale = 1.0;
				break;
			}
			return this.scale;
		}

		// Document units per centimetre.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public double GetScaleFromDocumentUnits()
		{
			this.scale = 1.0;
			// Each factor is the reciprocal of the matching metres factor, divided by 100. For
			// Millimeters, 1 / 0.001 / 100 = 10, and for Feet, 1 / 0.3048 / 100 ≈ 0.0328.
			Units units = GetDocumentUnits(GetActiveDocument());
			switch (units)
			{
			case Units.Meters:
				this.scale = 0.01;
				break;
			case Units.Centimeters:
				this.scale = 1.0;
				break;
			case Units.Millimeters:
				this.scale = 10.0;
				break;
			case Units.Feet:
				this.scale = 0.032808399;
				break;
			case Units.Inches:
				this.scale = 0.3937007874;
				break;
			case Units.Yards:
				this.scale = 0.010936133;
				break;
			case Units.Kilometers:
				this.scale = 1e-05;
				break;
			case Units.Miles:
				this.scale = 6.2137e-06;
				break;
			case Units.Micrometers:
				this.scale = 10000.0;
				break;
			case Units.Mils:
				this.scale = 393.700787402;
				break;
			case Units.Microinches:
				this.scale = 393700.79;
				break;
			// Any unlisted Units value gives 1.0, the same factor as Centimeters.
			default:
				this.scale = 1.0;
				break;
			}
			return this.scale;
		}

		// Settings units per centimetre.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public double GetSettingsUnitScale()
		{
			this.scale = 1.0;
			// The settings value is matched exactly against resource strings fetched by numeric
			// id, and the first id that matches picks the factor. Every factor here also appears
			// among the per-centimetre factors in GetScaleFromDocumentUnits.
			string unit = (string)GetSettingsUnit(GetCommonSettings());
			if (IsStringEqual(unit, GetLookupString(2688)))
			{
				this.scale = 1.0;
			}
			else if (IsStringEqual(unit, GetLookupString(2714)))
			{
				this.scale = 0.032808399;
			}
			else if (IsStringEqual(unit, GetLookupString(2726)))
			{
				this.scale = 0.3937007874;
			}
			else if (IsStringEqual(unit, GetLookupString(2742)))
			{
				this.scale = 1e-05;
			}
			else if (IsStringEqual(unit, GetLookupString(2766)))
			{
				this.scale = 0.01;
			}
			else if (IsStringEqual(unit, GetLookupString(2782)))
			{
				this.scale = 393700.79;
			}
			else if (IsStringEqual(unit, GetLookupString(2808)))
			{
				this.scale = 10000.0;
			}
			else if (IsStringEqual(unit, GetLookupString(2834)))
			{
				this.scale = 6.2137e-06;
			}
			else if (IsStringEqual(unit, GetLookupString(2848)))
			{
				this.scale = 10.0;
			}
			else if (IsStringEqual(unit, GetLookupString(2874)))
			{
				this.scale = 393.700787402;
			}
			else if (IsStringEqual(unit, GetLookupString(2886)))
			{
				this.scale = 0.010936133;
			}
			else
			{
				// A settings unit that matches no id, including null, yields 1.0.
				this.scale = 1.0;
			}
			return this.scale;
		}

		// Settings units per document unit.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public double ResolveSettingsUnitScale()
		{
			this.scale = 1.0;
			// This first pass gives metres per document unit, the same values as
			// GetScaleFromUnitEnum, and the chain below multiplies that value in place.
			Units units = GetDocumentUnits(GetActiveDocument());
			switch (units)
			{
			case Units.Meters:
				this.scale = 1.0;
				break;
			case Units.Centimeters:
				this.scale = 0.01;
				break;
			case Units.Millimeters:
				this.scale = 0.001;
				break;
			case Units.Feet:
				this.scale = 0.3048;
				break;
			case Units.Inches:
				this.scale = 0.0254;
				break;
			case Units.Yards:
				this.scale = 0.9144;
				break;
			case Units.Kilometers:
				this.scale = 1000.0;
				break;
			case Units.Miles:
				this.scale = 1609.34;
				break;
			case Units.Micrometers:
				this.scale = 1e-06;
				break;
			case Units.Mils:
				this.scale = 2.54e-05;
				break;
			case Units.Microinches:
				this.scale = 2.54e-08;
				break;
			default:
				this.scale = 1.0;
				break;
			}

			string unit = (string)GetSettingsUnit(GetCommonSettings());
			// Each factor here is 100 times the factor for the same lookup id in
			// GetSettingsUnitScale, for example 3.28084 against 0.032808399, because one is
			// per metre and the other per centimetre.
			if (IsStringEqual(unit, GetLookupString(2688)))
			{
				// For a document in Feet, the first pass gives 0.3048, and this branch turns it
				// into 0.3048 * 100 = 30.48.
				this.scale = 100.0 * this.scale;
			}
			else if (IsStringEqual(unit, GetLookupString(2714)))
			{
				this.scale = 3.28084 * this.scale;
			}
			else if (IsStringEqual(unit, GetLookupString(2726)))
			{
				this.scale = 39.3701 * this.scale;
			}
			else if (IsStringEqual(unit, GetLookupString(2742)))
			{
				this.scale = 0.001 * this.scale;
			}
			else if (IsStringEqual(unit, GetLookupString(2766)))
			{
				this.scale = 1.0 * this.scale;
			}
			else if (IsStringEqual(unit, GetLookupString(2782)))
			{
				this.scale = 39370078.74 * this.scale;
			}
			else if (IsStringEqual(unit, GetLookupString(2808)))
			{
				this.scale = 1000000.0 * this.scale;
			}
			else if (IsStringEqual(unit, GetLookupString(2834)))
			{
				this.scale = 0.000621371 * this.scale;
			}
			else if (IsStringEqual(unit, GetLookupString(2848)))
			{
				this.scale = 1000.0 * this.scale;
			}
			else if (IsStringEqual(unit, GetLookupString(2874)))
			{
				this.scale = 39370.1 * this.scale;
			}
			else if (IsStringEqual(unit, GetLookupString(2886)))
			{
				this.scale = 1.09361 * this.scale;
			}
			else
			{
				this.scale = 1.0;
			}
			return this.scale;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetActiveDocument()
		{
			// Read fresh on every call rather than cached.
			return Autodesk.Navisworks.Api.Application.ActiveDocument;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Units GetDocumentUnits(object document)
		{
			// Casts the argument to Document, so it must be the object that GetActiveDocument
			// returned.
			return ((Document)document).Units;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCommonSettings()
		{
			return CommonSettings.getSettings;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSettingsUnit(object settings)
		{
			// Returned as object; callers cast it to string before comparing.
			return ((CommonSettings)settings).Unit;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetLookupString(int id)
		{
			return ResourceProvider.dBDc6DqXI(id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsStringEqual(object left, object right)
		{
			// Casts both sides to string and uses C# string ==, which compares ordinally and
			// case-sensitively and treats two nulls as equal.
			return (string)left == (string)right;
		}
	}
}
