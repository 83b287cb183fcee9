/*
 * Collections Load requests; each member's name doubles as the collection name.
 */
namespace DatabaseSchema
{
	public enum MetaDataCollectionNames
	{
		Tables,
		Columns
	}
}
