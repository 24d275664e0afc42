/*
 * Maps product SKU strings to a Family value and an integer feature weight, and answers
 * family-membership questions about them. The SKU tables and the superset table are static
 * dictionaries built lazily on first read of their properties. Reading ProductFamilyMap or
 * ProductFeatureWeight runs BuildProductMap, which fills both SKU dictionaries together through
 * AddProduct; SupersetFamilyMap and FamilyNameToEnumMap each build themselves. The comparison
 * methods look SKUs up in ProductFamilyMap, then compare the families directly or through the
 * explicit lists in SupersetFamilyMap. Each lookup failure, such as an unknown SKU or a null
 * argument, is caught and reported as false.
 */
using System;
using System.Collections.Generic;

namespace BRIRITOR.Phoenix.License
{
	/// <summary>
	/// Product Sku, its Family mapping and any product family-specific functions..
	/// To add new Family/Sku/Function, add here.
	/// </summary>
	public static class ProductSku
	{
		/// <summary>
		/// Every member has an explicit number, so reordering the members does not change their
		/// values. SupersetFamilyMap needs a key for each new member, or IsSupersetFamily returns
		/// false whenever that member is the first argument. No SKU is ever mapped to All; All only
		/// serves as the key whose list covers every other family.
		/// </summary>
		public enum Family
		{
			All = 0,

			Classic9Acc = 1,
			Classic9Bil = 2,
			Classic9Pay = 3,
			Classic9Pos = 4,
			Classic9PosLite = 5,

			Classic1Acc = 6,
			Classic1Bil = 7,
			Classic1Pay = 8,
			Phoenix = 9,

			Classic1AccBil = 10,
			Classic1AccPay = 11,
			Classic1BilPay = 12,
			Classic1AccBilPay = 13,

			Classic9AccBil = 14,
			Classic9AccBilPay = 15,
			Classic9AccPay = 16,
			Classic9BilPay = 17,

			ClassicPay = 18,

			Classic9Acc1Bil = 19,
			Classic1Inv = 20,
			Classic9Acc1Inv = 21,

			EasyPayStandard = 22,

			Classic9Tas = 23,

			Classic9AccPay2012 = 24,
			Classic9AccBilPay2012 = 25,

			Classic9AccStandard = 26,
			Sage100 = 27,
			ClassicBSM = 28,
		}

		/// <summary>
		/// The backing fields start null. Each public property fills its field on first read and
		/// returns that same instance afterwards. The two SKU dictionaries are only ever filled
		/// together, by BuildProductMap.
		/// </summary>
		private static Dictionary<string, Family> _familyNameToEnumMap;
		private static Dictionary<string, int> _productFeatureWeight;
		private static Dictionary<string, Family> _productFamilyMap;
		private static Dictionary<Family, Family[]> _supersetFamilyMap;

		public static Dictionary<string, Family> FamilyNameToEnumMap
		{
			get
			{
				// Built once from the enum itself, so new Family members appear here without
				// further edits. Keys are the exact member names, so "Sage100" maps to
				// Family.Sage100. The default string comparison is case-sensitive, so "sage100" is
				// not found.
				if (_familyNameToEnumMap == null)
				{
					_familyNameToEnumMap = new Dictionary<string, Family>();

					foreach (Family f in Enum.GetValues(typeof(Family)))
					{
						_familyNameToEnumMap.Add(f.ToString(), f);
					}
				}

				// Callers get the live dictionary rather than a copy, so an entry a caller adds or
				// removes is seen by every later caller.
				return _familyNameToEnumMap;
			}
		}

		public static Dictionary<string, int> ProductFeatureWeight
		{
			get
			{
				// Either property's null check triggers BuildProductMap, which recreates both SKU
				// dictionaries. After a build, this map and ProductFamilyMap therefore hold the
				// same SKU keys.
				if (_productFeatureWeight == null)
				{
					BuildProductMap();
				}

				// Weights are only stored and exposed here; none of the comparison methods in this
				// class reads them.
				return _productFeatureWeight;
			}
		}

		public static Dictionary<string, Family> ProductFamilyMap
		{
			get
			{
				if (_productFamilyMap == null)
				{
					BuildProductMap();
				}

				return _productFamilyMap;
			}
		}

		/// <summary>
		/// Add new (top-level) Product SKU here
		/// </summary>
		private static void BuildProductMap()
		{
			// Both dictionaries are created before any AddProduct call, because AddProduct writes
			// straight into these fields and needs them to be non-null. Each SKU may appear only
			// once, since Dictionary.Add throws ArgumentException on a duplicate key.
			_productFamilyMap = new Dictionary<string, Family>();
			_productFeatureWeight = new Dictionary<string, int>();

			#region	Classic Money for Business Pac (Licene Model < v3.global)
			// SKUs come in groups that differ only in their last two letters. Every member of a
			// group shares one family and one weight, so a new variant is added by copying a line
			// of its group and changing that suffix.
			AddProduct("SUBS9CACCMY", Family.Classic9Acc, 90);
			AddProduct("SUBS9CACCSG", Family.Classic9Acc, 90);
			AddProduct("SUBS9CACCME", Family.Classic9Acc, 90);
			AddProduct("SUBS9CACCZZ", Family.Classic9Acc, 90);
			AddProduct("SUBS9CBILMY", Family.Classic9Bil, 90);
			AddProduct("SUBS9CBILSG", Family.Classic9Bil, 90);
			AddProduct("SUBS9CBILME", Family.Classic9Bil, 90);
			AddProduct("SUBS9CBILZZ", Family.Classic9Bil, 90);

			AddProduct("SUBS9CPAY000MY", Family.Classic9Pay, 91);
			AddProduct("SUBS9CPAY000SG", Family.Classic9Pay, 91);
			AddProduct("SUBS9CPAY000ME", Family.Classic9Pay, 91);
			AddProduct("SUBS9CPAY000ZZ", Family.Classic9Pay, 91);
			AddProduct("SUBS9CPAY060MY", Family.Classic9Pay, 90);
			AddProduct("SUBS9CPAY060SG", Family.Classic9Pay, 90);
			AddProduct("SUBS9CPAY060ME", Family.Classic9Pay, 90);
			AddProduct("SUBS9CPAY060ZZ", Family.Classic9Pay, 90);

			AddProduct("SUBSPAYMY", Family.ClassicPay, 90);
			AddProduct("SUBSPAYSG", Family.ClassicPay, 90);
			AddProduct("SUBSPAYME", Family.ClassicPay, 90);
			AddProduct("SUBSPAYZZ", Family.ClassicPay, 90);
			AddProduct("SUBSPAYSMY", Family.ClassicPay, 90);
			AddProduct("SUBSPAYSSG", Family.ClassicPay, 90);
			AddProduct("SUBSPAYSME", Family.ClassicPay, 90);
			AddProduct("SUBSPAYSZZ", Family.ClassicPay, 90);
			// These four SKUs map to ClassicPay with weight 10, well below the 90 to 96 of the
			// neighbouring ClassicPay SKUs. Two SKUs of one family can therefore carry very
			// different weights.
			AddProduct("SUBS9CPAY010CMY", Family.ClassicPay, 10);
			AddProduct("SUBS9CPAY010CSG", Family.ClassicPay, 10);
			AddProduct("SUBS9CPAY010CME", Family.ClassicPay, 10);
			AddProduct("SUBS9CPAY010CZZ", Family.ClassicPay, 10);

			AddProduct("SUBSPAY015MY", Family.ClassicPay, 90);
			AddProduct("SUBSPAY015SG", Family.ClassicPay, 90);
			AddProduct("SUBSPAY015ME", Family.ClassicPay, 90);
			AddProduct("SUBSPAY015ZZ", Family.ClassicPay, 90);
			AddProduct("SUBSPAY025MY", Family.ClassicPay, 91);
			AddProduct("SUBSPAY025SG", Family.ClassicPay, 91);
			AddProduct("SUBSPAY025ME", Family.ClassicPay, 91);
			AddProduct("SUBSPAY025ZZ", Family.ClassicPay, 91);
			AddProduct("SUBSPAY030MY", Family.ClassicPay, 92);
			AddProduct("SUBSPAY030SG", Family.ClassicPay, 92);
			AddProduct("SUBSPAY030ME", Family.ClassicPay, 92);
			AddProduct("SUBSPAY030ZZ", Family.ClassicPay, 92);
			AddProduct("SUBSPAY050MY", Family.ClassicPay, 93);
			AddProduct("SUBSPAY050SG", Family.ClassicPay, 93);
			AddProduct("SUBSPAY050ME", Family.ClassicPay, 93);
			AddProduct("SUBSPAY050ZZ", Family.ClassicPay, 93);
			AddProduct("SUBSPAY060MY", Family.ClassicPay, 94);
			AddProduct("SUBSPAY060SG", Family.ClassicPay, 94);
			AddProduct("SUBSPAY060ME", Family.ClassicPay, 94);
			AddProduct("SUBSPAY060ZZ", Family.ClassicPay, 94);
			AddProduct("SUBSPAY100MY", Family.ClassicPay, 95);
			AddProduct("SUBSPAY100SG", Family.ClassicPay, 95);
			AddProduct("SUBSPAY100ME", Family.ClassicPay, 95);
			AddProduct("SUBSPAY100ZZ", Family.ClassicPay, 95);
			AddProduct("SUBSPAY150MY", Family.ClassicPay, 96);
			AddProduct("SUBSPAY150SG", Family.ClassicPay, 96);
			AddProduct("SUBSPAY150ME", Family.ClassicPay, 96);
			AddProduct("SUBSPAY150ZZ", Family.ClassicPay, 96);
			// This group is also ClassicPay but carries weight 900. IsSameFamily still treats it
			// as equal to every other ClassicPay SKU, because it compares families only.
			AddProduct("SUBSPAY000MY", Family.ClassicPay, 900);
			AddProduct("SUBSPAY000SG", Family.ClassicPay, 900);
			AddProduct("SUBSPAY000ME", Family.ClassicPay, 900);
			AddProduct("SUBSPAY000ZZ", Family.ClassicPay, 900);

			AddProduct("SUBS9CPOSSVRMY", Family.Classic9Pos, 90);
			AddProduct("SUBS9CPOSSVRSG", Family.Classic9Pos, 90);
			AddProduct("SUBS9CPOSSVRME", Family.Classic9Pos, 90);
			AddProduct("SUBS9CPOSSVRZZ", Family.Classic9Pos, 90);
			AddProduct("SUBS9CPOSWKTMY", Family.Classic9Pos, 90);
			AddProduct("SUBS9CPOSWKTSG", Family.Classic9Pos, 90);
			AddProduct("SUBS9CPOSWKTME", Family.Classic9Pos, 90);
			AddProduct("SUBS9CPOSWKTZZ", Family.Classic9Pos, 90);

			AddProduct("SUBS9CPOSLITMY", Family.Classic9PosLite, 90);
			AddProduct("SUBS9CPOSLITSG", Family.Classic9PosLite, 90);
			AddProduct("SUBS9CPOSLITME", Family.Classic9PosLite, 90);
			AddProduct("SUBS9CPOSLITZZ", Family.Classic9PosLite, 90);

			AddProduct("SUBS1CACCMY", Family.Classic1Acc, 10);
			AddProduct("SUBS1CACCSG", Family.Classic1Acc, 10);
			AddProduct("SUBS1CACCME", Family.Classic1Acc, 10);
			AddProduct("SUBS1CACCZZ", Family.Classic1Acc, 10);
			AddProduct("SUBS1CBILMY", Family.Classic1Bil, 10);
			AddProduct("SUBS1CBILSG", Family.Classic1Bil, 10);
			AddProduct("SUBS1CBILME", Family.Classic1Bil, 10);
			AddProduct("SUBS1CBILZZ", Family.Classic1Bil, 10);
			AddProduct("SUBS1CINVMY", Family.Classic1Inv, 20);
			AddProduct("SUBS1CINVSG", Family.Classic1Inv, 20);
			AddProduct("SUBS1CINVME", Family.Classic1Inv, 20);
			AddProduct("SUBS1CINVZZ", Family.Classic1Inv, 20);
			AddProduct("SUBS1CPAYMY", Family.Classic1Pay, 10);
			AddProduct("SUBS1CPAYSG", Family.Classic1Pay, 10);
			AddProduct("SUBS1CPAYME", Family.Classic1Pay, 10);
			AddProduct("SUBS1CPAYZZ", Family.Classic1Pay, 10);

			// The Phoenix SKUs in this region carry weights from 50001 to 99999, and the later
			// SUBS...PC Phoenix group uses 20001 to 20500. A weight need not be unique: SUBS50P
			// and SUBS5P both carry 50500.
			AddProduct("SUBSSPMY", Family.Phoenix, 50001);
			AddProduct("SUBSSPSG", Family.Phoenix, 50001);
			AddProduct("SUBSSPME", Family.Phoenix, 50001);
			AddProduct("SUBSSPHK", Family.Phoenix, 50001);
			AddProduct("SUBSSPZZ", Family.Phoenix, 50001);
			AddProduct("SUBS1PMY", Family.Phoenix, 50010);
			AddProduct("SUBS1PSG", Family.Phoenix, 50010);
			AddProduct("SUBS1PME", Family.Phoenix, 50010);
			AddProduct("SUBS1PHK", Family.Phoenix, 50010);
			AddProduct("SUBS1PZZ", Family.Phoenix, 50010);
			AddProduct("SUBS9PMY", Family.Phoenix, 50090);
			AddProduct("SUBS9PSG", Family.Phoenix, 50090);
			AddProduct("SUBS9PME", Family.Phoenix, 50090);
			AddProduct("SUBS9PHK", Family.Phoenix, 50090);
			AddProduct("SUBS9PZZ", Family.Phoenix, 50090);
			AddProduct("SUBS40PMY", Family.Phoenix, 50400);
			AddProduct("SUBS40PSG", Family.Phoenix, 50400);
			AddProduct("SUBS40PHK", Family.Phoenix, 50400);
			AddProduct("SUBS40PME", Family.Phoenix, 50400);
			AddProduct("SUBS40PZZ", Family.Phoenix, 50400);
			AddProduct("SUBS50PMY", Family.Phoenix, 50500);
			AddProduct("SUBS50PSG", Family.Phoenix, 50500);
			AddProduct("SUBS50PME", Family.Phoenix, 50500);
			AddProduct("SUBS50PHK", Family.Phoenix, 50500);
			AddProduct("SUBS50PZZ", Family.Phoenix, 50500);
			AddProduct("SUBSDEVPMY", Family.Phoenix, 99999);
			AddProduct("SUBSDEVPSG", Family.Phoenix, 99999);
			AddProduct("SUBSDEVPME", Family.Phoenix, 99999);
			AddProduct("SUBSDEVPHK", Family.Phoenix, 99999);
			AddProduct("SUBSDEVPZZ", Family.Phoenix, 99999);
			AddProduct("SUBS5PMY", Family.Phoenix, 50500);
			AddProduct("SUBS5PSG", Family.Phoenix, 50500);
			AddProduct("SUBS5PHK", Family.Phoenix, 50500);
			AddProduct("SUBS5PZZ", Family.Phoenix, 50500);

			// Sage100 SKUs share the 50500 weight of SUBS50P but belong to a different family. So
			// IsSameFamily("SUBS100PMY", "SUBS50PMY") is false even though the weights match.
			AddProduct("SUBS100PMY", Family.Sage100, 50500);
			AddProduct("SUBS100PSG", Family.Sage100, 50500);
			AddProduct("SUBS100PHK", Family.Sage100, 50500);
			AddProduct("SUBS100PZZ", Family.Sage100, 50500);

			AddProduct("SUBS1PCMY", Family.Phoenix, 20010);
			AddProduct("SUBS1PCSG", Family.Phoenix, 20010);
			AddProduct("SUBS1PCME", Family.Phoenix, 20010);
			AddProduct("SUBS1PCZZ", Family.Phoenix, 20010);
			AddProduct("SUBS9PCMY", Family.Phoenix, 20090);
			AddProduct("SUBS9PCSG", Family.Phoenix, 20090);
			AddProduct("SUBS9PCME", Family.Phoenix, 20090);
			AddProduct("SUBS9PCZZ", Family.Phoenix, 20090);
			AddProduct("SUBS40PCMY", Family.Phoenix, 20400);
			AddProduct("SUBS40PCSG", Family.Phoenix, 20400);
			AddProduct("SUBS40PCME", Family.Phoenix, 20400);
			AddProduct("SUBS40PCZZ", Family.Phoenix, 20400);
			AddProduct("SUBS50PCMY", Family.Phoenix, 20500);
			AddProduct("SUBS50PCSG", Family.Phoenix, 20500);
			AddProduct("SUBS50PCME", Family.Phoenix, 20500);
			AddProduct("SUBS50PCZZ", Family.Phoenix, 20500);
			AddProduct("SUBSSPCMY", Family.Phoenix, 20001);
			AddProduct("SUBSSPCSG", Family.Phoenix, 20001);
			AddProduct("SUBSSPCME", Family.Phoenix, 20001);
			AddProduct("SUBSSPCZZ", Family.Phoenix, 20001);
			#endregion

			#region	Classic Pac - with country code (Licene Model >= v3.global)
			// From here on, a single SKU maps to a combined family. What it covers is decided by
			// that family's list in SupersetFamilyMap, not by anything in this table.
			AddProduct("SUBS1CABMY", Family.Classic1AccBil, 110);
			AddProduct("SUBS1CABSG", Family.Classic1AccBil, 110);
			AddProduct("SUBS1CABME", Family.Classic1AccBil, 110);
			AddProduct("SUBS1CABZZ", Family.Classic1AccBil, 110);

			AddProduct("SUBS1CAPMY", Family.Classic1AccPay, 110);
			AddProduct("SUBS1CAPSG", Family.Classic1AccPay, 110);
			AddProduct("SUBS1CAPME", Family.Classic1AccPay, 110);
			AddProduct("SUBS1CAPZZ", Family.Classic1AccPay, 110);

			AddProduct("SUBS1CBPMY", Family.Classic1BilPay, 110);
			AddProduct("SUBS1CBPSG", Family.Classic1BilPay, 110);
			AddProduct("SUBS1CBPME", Family.Classic1BilPay, 110);
			AddProduct("SUBS1CBPZZ", Family.Classic1BilPay, 110);

			AddProduct("SUBS1CABPMY", Family.Classic1AccBilPay, 1110);
			AddProduct("SUBS1CABPSG", Family.Classic1AccBilPay, 1110);
			AddProduct("SUBS1CABPME", Family.Classic1AccBilPay, 1110);
			AddProduct("SUBS1CABPZZ", Family.Classic1AccBilPay, 1110);

			AddProduct("SUBS9CABMY", Family.Classic9AccBil, 990);
			AddProduct("SUBS9CABSG", Family.Classic9AccBil, 990);
			AddProduct("SUBS9CABME", Family.Classic9AccBil, 990);
			AddProduct("SUBS9CABZZ", Family.Classic9AccBil, 990);

			AddProduct("SUBS9CAPMY", Family.Classic9AccPay, 990);
			AddProduct("SUBS9CAPSG", Family.Classic9AccPay, 990);
			AddProduct("SUBS9CAPME", Family.Classic9AccPay, 990);
			AddProduct("SUBS9CAPZZ", Family.Classic9AccPay, 990);

			AddProduct("SUBS9CBPMY", Family.Classic9BilPay, 990);
			AddProduct("SUBS9CBPSG", Family.Classic9BilPay, 990);
			AddProduct("SUBS9CBPME", Family.Classic9BilPay, 990);
			AddProduct("SUBS9CBPZZ", Family.Classic9BilPay, 990);

			AddProduct("SUBS9CABPMY", Family.Classic9AccBilPay, 9990);
			AddProduct("SUBS9CABPSG", Family.Classic9AccBilPay, 9990);
			AddProduct("SUBS9CABPME", Family.Classic9AccBilPay, 9990);
			AddProduct("SUBS9CABPZZ", Family.Classic9AccBilPay, 9990);

			AddProduct("SUBS9CA1CBMY", Family.Classic9Acc1Bil, 910);
			AddProduct("SUBS9CA1CBSG", Family.Classic9Acc1Bil, 910);
			AddProduct("SUBS9CA1CBME", Family.Classic9Acc1Bil, 910);
			AddProduct("SUBS9CA1CBZZ", Family.Classic9Acc1Bil, 910);
			AddProduct("SUBS9CA1CIMY", Family.Classic9Acc1Inv, 920);
			AddProduct("SUBS9CA1CISG", Family.Classic9Acc1Inv, 920);
			AddProduct("SUBS9CA1CIME", Family.Classic9Acc1Inv, 920);
			AddProduct("SUBS9CA1CIZZ", Family.Classic9Acc1Inv, 920);

			// These SKUs reuse Classic9AccBil and weight 990. So IsSameFamily("SUBS50CABMY",
			// "SUBS9CABSG") is true.
			AddProduct("SUBS50CABMY", Family.Classic9AccBil, 990);
			AddProduct("SUBS50CABSG", Family.Classic9AccBil, 990);
			AddProduct("SUBS50CABME", Family.Classic9AccBil, 990);
			AddProduct("SUBS50CABZZ", Family.Classic9AccBil, 990);
			#endregion

			#region	Easy Pay Standard
			// This single SKU has no group of suffix variants, so it is the only SKU that
			// CheckFamily accepts for EasyPayStandard.
			AddProduct("SEPSSG", Family.EasyPayStandard, 100);
			#endregion

			#region	Classic Travel Add-On
			AddProduct("SUBS9CTASMY", Family.Classic9Tas, 100);
			AddProduct("SUBS9CTASSG", Family.Classic9Tas, 100);
			AddProduct("SUBS9CTASME", Family.Classic9Tas, 100);
			AddProduct("SUBS9CTASZZ", Family.Classic9Tas, 100);
			#endregion

			#region	Classic Money for Business Pac 2012
			// Within Classic9AccPay2012, the weights step from 995 to 998 across the 025, 050, 100
			// and 000 groups.
			AddProduct("SUBS9CAP025MY", Family.Classic9AccPay2012, 995);
			AddProduct("SUBS9CAP025SG", Family.Classic9AccPay2012, 995);
			AddProduct("SUBS9CAP025ME", Family.Classic9AccPay2012, 995);
			AddProduct("SUBS9CAP025ZZ", Family.Classic9AccPay2012, 995);
			AddProduct("SUBS9CAP050MY", Family.Classic9AccPay2012, 996);
			AddProduct("SUBS9CAP050SG", Family.Classic9AccPay2012, 996);
			AddProduct("SUBS9CAP050ME", Family.Classic9AccPay2012, 996);
			AddProduct("SUBS9CAP050ZZ", Family.Classic9AccPay2012, 996);
			AddProduct("SUBS9CAP100MY", Family.Classic9AccPay2012, 997);
			AddProduct("SUBS9CAP100SG", Family.Classic9AccPay2012, 997);
			AddProduct("SUBS9CAP100ME", Family.Classic9AccPay2012, 997);
			AddProduct("SUBS9CAP100ZZ", Family.Classic9AccPay2012, 997);
			AddProduct("SUBS9CAP000MY", Family.Classic9AccPay2012, 998);
			AddProduct("SUBS9CAP000SG", Family.Classic9AccPay2012, 998);
			AddProduct("SUBS9CAP000ME", Family.Classic9AccPay2012, 998);
			AddProduct("SUBS9CAP000ZZ", Family.Classic9AccPay2012, 998);

			// Within Classic9AccBilPay2012, the weights likewise step from 8995 to 8998 across the
			// same four groups.
			AddProduct("SUBS9CABP025MY", Family.Classic9AccBilPay2012, 8995);
			AddProduct("SUBS9CABP025SG", Family.Classic9AccBilPay2012, 8995);
			AddProduct("SUBS9CABP025ME", Family.Classic9AccBilPay2012, 8995);
			AddProduct("SUBS9CABP025ZZ", Family.Classic9AccBilPay2012, 8995);
			AddProduct("SUBS9CABP050MY", Family.Classic9AccBilPay2012, 8996);
			AddProduct("SUBS9CABP050SG", Family.Classic9AccBilPay2012, 8996);
			AddProduct("SUBS9CABP050ME", Family.Classic9AccBilPay2012, 8996);
			AddProduct("SUBS9CABP050ZZ", Family.Classic9AccBilPay2012, 8996);
			AddProduct("SUBS9CABP100MY", Family.Classic9AccBilPay2012, 8997);
			AddProduct("SUBS9CABP100SG", Family.Classic9AccBilPay2012, 8997);
			AddProduct("SUBS9CABP100ME", Family.Classic9AccBilPay2012, 8997);
			AddProduct("SUBS9CABP100ZZ", Family.Classic9AccBilPay2012, 8997);
			AddProduct("SUBS9CABP000MY", Family.Classic9AccBilPay2012, 8998);
			AddProduct("SUBS9CABP000SG", Family.Classic9AccBilPay2012, 8998);
			AddProduct("SUBS9CABP000ME", Family.Classic9AccBilPay2012, 8998);
			AddProduct("SUBS9CABP000ZZ", Family.Classic9AccBilPay2012, 8998);
			#endregion

			#region	Classic Money for Business Standard
			AddProduct("SUBS9CACSMY", Family.Classic9AccStandard, 900);
			AddProduct("SUBS9CACSSG", Family.Classic9AccStandard, 900);
			AddProduct("SUBS9CACSME", Family.Classic9AccStandard, 900);
			AddProduct("SUBS9CACSZZ", Family.Classic9AccStandard, 900);
			#endregion

			#region	Classic Budget Manager Personal
			AddProduct("SUBSBSMMY", Family.ClassicBSM, 10);
			AddProduct("SUBSBSMSG", Family.ClassicBSM, 10);
			AddProduct("SUBSBSMHK", Family.ClassicBSM, 10);
			AddProduct("SUBSBSMZZ", Family.ClassicBSM, 10);
            #endregion
        }

        /// <summary>
        /// Call this only after BuildProductMap has created both dictionaries. Both Adds use the
        /// same key, which keeps the two maps in step.
        /// </summary>
        private static void AddProduct(string sku, Family family, int featureWeight)
		{
			_productFamilyMap.Add(sku, family);
			_productFeatureWeight.Add(sku, featureWeight);
		}

		/// <summary>
		/// Add new superset family map here
		/// </summary>
		public static Dictionary<Family, Family[]> SupersetFamilyMap
		{
			get
			{
				if (_supersetFamilyMap == null)
				{
					// Each key maps to the families it counts as containing. IsSupersetFamily
					// reads only the key's own list, so every contained family must be written out
					// in full.
					_supersetFamilyMap = new Dictionary<Family, Family[]>();
					// The All list holds all 28 other members but not All itself. So
					// IsSupersetFamily(Family.All, Family.All) is false, while
					// IsSupersetFamily(Family.All, x) is true for every other member x.
					_supersetFamilyMap.Add(Family.All,
						new Family[] {
							Family.Classic9Acc,
							Family.Classic9Bil,
							Family.Classic9Pay,
                            Family.Classic9Pos,
                            Family.Classic9PosLite,
 
							Family.Classic1Acc,
							Family.Classic1Bil,
							Family.Classic1Pay,
							Family.Phoenix,
							
							Family.Classic1AccBil,
							Family.Classic1AccPay,
							Family.Classic1BilPay,
							Family.Classic1AccBilPay,
	
							Family.Classic9AccBil,
							Family.Classic9AccBilPay,
							Family.Classic9AccPay,
							Family.Classic9BilPay,
							Family.ClassicPay,
						
							Family.Classic9Acc1Bil, 
							Family.Classic1Inv, 
							Family.Classic9Acc1Inv,

							Family.EasyPayStandard,

							Family.Classic9Tas,

							Family.Classic9AccPay2012,
							Family.Classic9AccBilPay2012,

							Family.Classic9AccStandard,

							Family.Sage100,

							Family.ClassicBSM,
						});

					// A single-entry list makes a family a superset only of itself. For example,
					// IsSupersetFamily(Classic9Acc, Classic9AccBil) is false.
					_supersetFamilyMap.Add(Family.Classic9Acc, new Family[] { Family.Classic9Acc });
					_supersetFamilyMap.Add(Family.Classic9Bil, new Family[] { Family.Classic9Bil });
					_supersetFamilyMap.Add(Family.Classic9Pay, new Family[] { Family.Classic9Pay });
                    _supersetFamilyMap.Add(Family.Classic9Pos, new Family[] { Family.Classic9Pos });
                    _supersetFamilyMap.Add(Family.Classic9PosLite, new Family[] { Family.Classic9PosLite });
                    _supersetFamilyMap.Add(Family.Classic1Acc, new Family[] { Family.Classic1Acc });
					_supersetFamilyMap.Add(Family.Classic1Bil, new Family[] { Family.Classic1Bil });
					_supersetFamilyMap.Add(Family.Classic1Pay, new Family[] { Family.Classic1Pay });
					_supersetFamilyMap.Add(Family.ClassicPay, new Family[] { Family.ClassicPay });
					_supersetFamilyMap.Add(Family.Phoenix, new Family[] { Family.Phoenix });
					_supersetFamilyMap.Add(Family.Sage100, new Family[] { Family.Sage100 });

					// Each pair family lists itself and its two parts. So
					// IsSupersetFamily(Classic1AccBil, Classic1Bil) is true, and
					// IsSupersetFamily(Classic1AccBil, Classic1Pay) is false.
					_supersetFamilyMap.Add(Family.Classic1AccBil, new Family[] { Family.Classic1AccBil, Family.Classic1Acc, Family.Classic1Bil });
					_supersetFamilyMap.Add(Family.Classic1AccPay, new Family[] { Family.Classic1AccPay, Family.Classic1Acc, Family.Classic1Pay });
					_supersetFamilyMap.Add(Family.Classic1BilPay, new Family[] { Family.Classic1BilPay, Family.Classic1Bil, Family.Classic1Pay });
					// The triple family lists every pair and every single part by hand. So
					// IsSupersetFamily(Classic1AccBilPay, Classic1AccPay) is true, while
					// IsSupersetFamily(Classic1AccPay, Classic1AccBilPay) is false.
					_supersetFamilyMap.Add(Family.Classic1AccBilPay, new Family[] {
						Family.Classic1AccBilPay, 
						Family.Classic1AccBil, 
						Family.Classic1AccPay, 
						Family.Classic1BilPay,
						Family.Classic1Acc, 
						Family.Classic1Bil,
						Family.Classic1Pay
					});

					_supersetFamilyMap.Add(Family.Classic9AccBil, new Family[] { Family.Classic9AccBil, Family.Classic9Acc, Family.Classic9Bil });
					_supersetFamilyMap.Add(Family.Classic9AccPay, new Family[] { Family.Classic9AccPay, Family.Classic9Acc, Family.Classic9Pay });
					_supersetFamilyMap.Add(Family.Classic9BilPay, new Family[] { Family.Classic9BilPay, Family.Classic9Bil, Family.Classic9Pay });
					_supersetFamilyMap.Add(Family.Classic9AccBilPay, new Family[] {
						Family.Classic9AccBilPay,
						Family.Classic9AccBil, 
						Family.Classic9AccPay, 
						Family.Classic9BilPay,
						Family.Classic9Acc,
						Family.Classic9Bil, 
						Family.Classic9Pay
					});

					// These families mix parts of both lines. For instance, Classic9Acc1Bil
					// contains Classic9Acc and Classic1Bil but not Classic9Bil.
					_supersetFamilyMap.Add(Family.Classic9Acc1Bil, new Family[] { Family.Classic9Acc1Bil, Family.Classic9Acc, Family.Classic1Bil });
					_supersetFamilyMap.Add(Family.Classic1Inv, new Family[] { Family.Classic1Inv});
					_supersetFamilyMap.Add(Family.Classic9Acc1Inv, new Family[] { Family.Classic9Acc1Inv, Family.Classic9Acc, Family.Classic1Inv});

					_supersetFamilyMap.Add(Family.EasyPayStandard, new Family[] { Family.EasyPayStandard });

					_supersetFamilyMap.Add(Family.Classic9Tas, new Family[] { Family.Classic9Tas });

					// This list holds ClassicPay rather than Classic9Pay. So
					// IsSupersetFamily(Classic9AccPay2012, ClassicPay) is true, and
					// IsSupersetFamily(Classic9AccPay2012, Classic9Pay) is false.
					_supersetFamilyMap.Add(Family.Classic9AccPay2012, new Family[] { Family.Classic9AccPay2012,
						Family.Classic9Acc,
						Family.ClassicPay});
					// This list names Classic9AccBil and Classic9AccPay2012 but not
					// Classic9AccPay, Classic9BilPay or Classic9Pay. The lists of the named
					// families are not consulted, so IsSupersetFamily(Classic9AccBilPay2012,
					// Classic9Pay) is false.
					_supersetFamilyMap.Add(Family.Classic9AccBilPay2012, new Family[] {
						Family.Classic9AccBilPay2012,
						Family.Classic9AccBil,
						Family.Classic9AccPay2012,
						Family.Classic9Acc,
						Family.Classic9Bil,
						Family.ClassicPay});

					_supersetFamilyMap.Add(Family.Classic9AccStandard, new Family[] { Family.Classic9AccStandard });

					_supersetFamilyMap.Add(Family.ClassicBSM, new Family[] { Family.ClassicBSM });
                }

				return _supersetFamilyMap;
			}
		}

		/// <summary>
		/// Returns TRUE if two SKU belong to the same Family
		/// </summary>
		public static bool IsSameFamily(string sku1, string sku2)
		{
            try
            {
                // Both lookups go through the property, so the first call builds the SKU maps. An
                // unknown SKU throws KeyNotFoundException and a null SKU throws
                // ArgumentNullException; both are caught and fall through to false. So two unknown
                // SKUs are never reported as the same family.
                return ProductFamilyMap[sku1] == ProductFamilyMap[sku2];
            }
            catch
            {
            }
            return false;
		}

		/// <summary>
		/// Returns TRUE if first Family is a superset of second family
		/// </summary>
		public static bool IsSupersetFamily(Family family1, Family family2)
		{
            try
            {
                // A linear scan of one explicit list, with no recursion into the lists of the
                // families it names. An enum value with no key, such as (Family)99, throws
                // KeyNotFoundException, which the catch turns into false.
                foreach (Family f in SupersetFamilyMap[family1])
                {
                    if (f == family2)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
			return false;
		}

		/// <summary>
		/// Returns TRUE if the first sku belongs to a superset of the second one's family
		/// </summary>
		public static bool IsSupersetFamily(string sku1, string sku2)
		{
            try
            {
                // Both SKUs are resolved to families first, then the family overload decides. For
                // example, "SUBS9CABPMY" maps to Classic9AccBilPay and "SUBS9CACCSG" maps to
                // Classic9Acc, giving true; swapping the two arguments gives false. No SKU maps to
                // All, so the All entry is never reached through this overload.
                return IsSupersetFamily(ProductFamilyMap[sku1], ProductFamilyMap[sku2]);
            }
            catch
            {
            }
			return false;
		}

		/// <summary>
		/// Returns TRUE if the sku belongs to the family
		/// </summary>
		public static bool CheckFamily(Family family, string sku)
		{
            try
            {
                // No SKU maps to All, so CheckFamily(Family.All, sku) is false for every SKU. Use
                // IsSupersetFamily to test membership through a superset instead.
                return ProductFamilyMap[sku] == family;
            }
            catch
            {
            }
			return false;
		}
	}
}
