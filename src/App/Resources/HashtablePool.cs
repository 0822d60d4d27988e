/*
 * Keeps one process-wide table of default connection settings. The first GetInstance call builds a
 * HashtablePool, whose constructor fills it from defaultTable and then locks it, so later writes
 * through the indexer, Add or Clear throw NotSupportedException. Callers get a synchronized
 * wrapper, and LoadDefaults copies each entry into a NameValueCollection.
 */
namespace App.Resources
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Resources;

	class HashtablePool : Hashtable
	{
		internal const string footprint = "$Revision$";

		/// <summary>
		/// Each row is a key followed by its value, so Read stores row[0] as the key and row[1] as
		/// the value.
		/// </summary>
		private static readonly string[][] defaultTable = new string[][]{
		new string[]{ConnectionKeys.DATASOURCEDEFERDESCRIBEPARAM, "1"},
		new string[]{ConnectionKeys.APPLICATIONNAME, "SuiteAnalyticsConnect 6.0 ADO.NET Application"},
		new string[]{"auth.provider.1", "BriveNia.SuiteAnalyticsConnect.auth.IntegratedNTProvider"},
		new string[]{"auth.provider.2", "BriveNia.SuiteAnalyticsConnect.auth.HostUIDProvider"},
		new string[]{"auth.provider.3", "BriveNia.SuiteAnalyticsConnect.auth.AnonymousProvider"},
		new string[]{"auth.provider.4", "BriveNia.SuiteAnalyticsConnect.auth.KerberosProvider"},
		};

		private static Hashtable properties;
		private bool readonly_ = false;

		public static Hashtable GetInstance()
		{
			if (null == properties)
			{
				properties = new HashtablePool(); // defaults configuration
			}
			return Hashtable.Synchronized(properties);
		}

		public override object this[object key]
		{
			get
			{
				return base[key];
			}
			set
			{
				if (readonly_)
				{
					throw new System.NotSupportedException();
				}
				base[key] = value;
			}
		}

		public override void Add(object key, object valeu)
		{
			if (readonly_)
			{
				throw new System.NotSupportedException();
			}
			base.Add(key, valeu);
		}

		public override void Clear()
		{
			if (readonly_)
			{
				throw new System.NotSupportedException();
			}
			base.Clear();
		}

		public static void LoadDefaults(System.Collections.Specialized.NameValueCollection cco)
		{
			System.Collections.IEnumerator ie = GetInstance().GetEnumerator();
			while (ie.MoveNext())
			{
				System.Collections.DictionaryEntry de = (System.Collections.DictionaryEntry) ie.Current;
				// Every key and value must be a string, or the cast throws InvalidCastException.
				cco.Add((String) de.Key, (String) de.Value);
			}
		}

		private HashtablePool()
		{
			Read(this);
			// This is set only after Read, because Read writes through the overridden indexer,
			// which throws once this flag is true.
			readonly_ = true;
		}

		private static void Read(System.Collections.Hashtable hash)
		{
			for (int i = 0; i < defaultTable.Length; i++)
			{
				// The indexer is used rather than Add, so a repeated key in defaultTable keeps the
				// later value instead of throwing.
				hash[defaultTable[i][0]] = defaultTable[i][1];
			}
		}
	}
}
