/*
 * Named record with id, current and old name, filled by Parse from a Firebird reader row.
 */
using FirebirdSql.Data.FirebirdClient;

namespace ELDETEC.KP.DmsImport.KpDb.DbObjects
{
    public interface INames
    {
        int Id { get; set; }
        string Name { get; set; }
        string OldName { get; set; }

        void Parse(FbDataReader reader);
    }
}
