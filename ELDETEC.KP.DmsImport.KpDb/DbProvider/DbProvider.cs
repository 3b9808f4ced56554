/*
 * Base for the database classes: it holds one Firebird connection and the user name, and runs SQL
 * on that connection. Owner classes call Connect, then pass _fbCon and the user to peer objects
 * through the two-argument constructor, so owner and peers share one open connection. Each Execute
 * helper builds a new command on that connection without setting a transaction, and needs the
 * connection to be set and open first.
 */
using System;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;

namespace ELDETEC.KP.DmsImport.KpDb.DbProvider
{
    public class DbProvider
    {
        protected FbConnection _fbCon;
        protected string _loggedUser;

        protected List<string> forbiddenChars = new List<string>
                { "\\", "/", "?", "*", "\"", "'", ":", "|", "[", "]", ";", "=", ",", "<", ">" };

        public string LoggedUser
        {
            get
            {
                return _loggedUser;
            }
        }

        /// <summary>
        /// Used by Db and MailDb, which fill the fields later through Connect.
        /// </summary>
        protected DbProvider()
        {
            
        }

        public DbProvider(FbConnection fbCon, string loggedUser)
        {
            _fbCon = fbCon;
            _loggedUser = loggedUser;
        }        

        /// <summary>
        /// The connection is opened at once on port 3050 with ServerType 0. Exceptions from Open
        /// reach the caller, and _loggedUser is assigned only after a successful open.
        /// </summary>
        public void Connect(string dbSource, string dbFile, string user, string password)
        {
            _fbCon = new FbConnection("DataSource=" + dbSource + ";ServerType=0;User=" + user
            + ";Password=" + password + ";Database=" + dbFile
            + ";port=3050");
            _fbCon.Open();

            _loggedUser = user;
        }

        /// <summary>
        /// The returned reader belongs to the caller, who must dispose it; the command is not
        /// disposed here.
        /// </summary>
        protected FbDataReader ExecuteQuery(string sql)
        {
            FbCommand command = new FbCommand();
            command.Connection = _fbCon;
            command.CommandText = sql;
            return command.ExecuteReader();
        }

        protected int ExecuteNonQuery(string sql)
        {
            FbCommand command = new FbCommand();
            command.Connection = _fbCon;
            command.CommandText = sql;
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// A null parameter array adds nothing, so the call then behaves like the one-argument
        /// overload.
        /// </summary>
        protected int ExecuteNonQuery(string sql, params FbParameter[] parameters)
        {
            FbCommand command = new FbCommand();
            command.Connection = _fbCon;
            command.CommandText = sql;
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Zwraca 1 pole z 1 rekordu tabeli.
        /// </summary>
        /// <param name="sql">zapytanie</param>
        /// <returns>result</returns>
        protected Object ExecuteScalar(string sql)
        {
            FbCommand command = new FbCommand();
            command.Connection = _fbCon;
            command.CommandText = sql;
            return command.ExecuteScalar();
        }

        /// <summary>
        /// Podziaka ' por 2x
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        protected string PrepareSqlString(string text)
        {
            // Every single quote is doubled for use inside an SQL string literal: "it's" becomes
            // "it''s".
            text = text.Replace("'", "''");
            return text;
        }
    }
}
