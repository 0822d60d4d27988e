namespace ConnectionPooling
{
	using System.Data;
	using System.Data.Common;
	using System.IO;

	/// <summary>
	/// Answers DbConnection.GetSchema for the sessions of one pool manager.
	/// </summary>
	internal abstract class MetaDataFactory
	{
		internal abstract DataTable GetSchema(string collectionName, string[] restrictions, DbConnection connection, SessionBase session);
	}

	/// <summary>
	/// Serves the collections that the embedded metadata resource describes (MetaDataCollections,
	/// Restrictions, DataSourceInformation, DataTypes, ReservedWords); every other collection is read
	/// from the server by ReadCollection.
	/// </summary>
	internal abstract class MetaDataCollectionBase : MetaDataFactory
	{
		private readonly DataSet m_metaData = new DataSet();
		protected DataTable m_restrictionsTable;

		protected MetaDataCollectionBase(string resourceName)
		{
			using (Stream stream = typeof(MetaDataCollectionBase).Assembly.GetManifestResourceStream(resourceName))
			{
				m_metaData.ReadXml(stream, XmlReadMode.ReadSchema);
			}
			m_restrictionsTable = m_metaData.Tables[DbMetaDataCollectionNames.Restrictions];
		}

		internal override DataTable GetSchema(string collectionName, string[] restrictions, DbConnection connection, SessionBase session)
		{
			// The name is matched ignoring case; an unknown name gives null.
			DataTable source = m_metaData.Tables[collectionName];
			if (source == null)
			{
				return ReadCollection(collectionName, restrictions, connection, session);
			}
			DataTable result = source.Clone();
			foreach (DataRow row in source.Rows)
			{
				if (ShouldIncludeRow(source, row, session))
				{
					DataRow copy = result.NewRow();
					foreach (DataColumn column in source.Columns)
					{
						copy[column.ColumnName] = GetColumnValue(column, row, source, session);
					}
					result.Rows.Add(copy);
				}
			}
			if (source.TableName == DbMetaDataCollectionNames.DataSourceInformation)
			{
				FillProviderInfo(result, session);
			}
			else if (source.TableName == DbMetaDataCollectionNames.ReservedWords)
			{
				FillKeywords(result, session);
			}
			result.AcceptChanges();
			return result;
		}

		protected abstract DataTable ReadCollection(string collection, string[] restrictions, DbConnection connection, SessionBase session);

		protected virtual void FillKeywords(DataTable dataTypeTable, SessionBase session)
		{
		}

		/// <summary>
		/// Row 0 comes from the resource; the product version is the connected server's.
		/// </summary>
		protected virtual void FillProviderInfo(DataTable dataTypeTable, SessionBase session)
		{
			string version = session.ServerVersion();
			dataTypeTable.Rows[0][DbMetaDataColumnNames.DataSourceProductVersion] = version;
			dataTypeTable.Rows[0][DbMetaDataColumnNames.DataSourceProductVersionNormalized] = version;
		}

		protected virtual bool ShouldIncludeRow(DataTable schemaTable, DataRow dataRow, SessionBase session)
		{
			return true;
		}

		protected virtual object GetColumnValue(DataColumn dataColumn, DataRow dataRow, DataTable schemaTable, SessionBase session)
		{
			return dataRow[dataColumn];
		}
	}
}
