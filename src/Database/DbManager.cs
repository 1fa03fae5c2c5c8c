/*
 * DbManager reads three tables of a SQLite database file into description, stimulus and reaction
 * objects. The constructor builds one connection from the file name given as the data source. Each
 * read method locks a shared object, opens that connection, runs a SELECT over a whole table,
 * copies the rows into new objects and closes the connection in a finally block. Any exception
 * inside a read method is written to debug output and becomes a null result, so callers must check
 * for null. The read methods need no particular call order.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Diagnostics;
using SIBAS_Application.Entities;

namespace SIBAS_Application.Database
{
    public class DbManager
    {
        private SQLiteConnection _connectionDb;
        private SQLiteConnectionStringBuilder _connStringBuilder;
        private string _dbName;
        /// <summary>
        /// Guards the single shared connection. Every read method holds this lock from Open to
        /// Close, so two threads never open or close the connection at the same time.
        /// </summary>
        private readonly object _synchObject = new object();

        public DbManager(string dbName)
        {
            _dbName = dbName;
            ConnectTo();
        }

        private void ConnectTo()
        {
            _connStringBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = _dbName,
                Version = 3
            };
            // The connection is only built here, not opened; each read method opens and closes it
            // around its own query.
            _connectionDb = new SQLiteConnection(_connStringBuilder.ToString());
        }

        /// <summary>
        /// Get database descriptions, extracting 
        /// row by row from the table "descr".
        /// </summary>
        /// <returns>The instance of <see cref="DbDescription"/> building with
        /// database file attributes.</returns>
        public DbDescription GetDbDescription()
        {
            var dbDescription = new DbDescription();
            lock (_synchObject)
                try
                {
                    _connectionDb.Open();
                    const string queryDescr = "SELECT * FROM descr";
                    var cmdDbDescr = new SQLiteCommand(queryDescr, _connectionDb);
                    var rdrDbDescr = cmdDbDescr.ExecuteReader();
                    // Each row overwrites the same properties, so with several rows the last one
                    // wins. An empty table returns a description with unset properties rather than
                    // null.
                    while (rdrDbDescr.Read())
                    {
                        dbDescription.Name = rdrDbDescr["name"].ToString();
                        dbDescription.Date = rdrDbDescr["data"].ToString();
                        dbDescription.Authors = rdrDbDescr["authors"].ToString();
                        dbDescription.Version = rdrDbDescr["version"].ToString();
                        // bool.Parse accepts only True or False text, ignoring letter case;
                        // anything else throws, and the method returns null.
                        dbDescription.IsForward = bool.Parse(rdrDbDescr["forward"].ToString());
                    }
                    return dbDescription;
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    return null;
                }
                finally
                {
                    _connectionDb.Close();
                }
        }

        /// <summary>
        /// Extract stimulus stats for forward and backward database file,
        /// reading row by row from table "stat".
        /// </summary>
        /// <returns>An <see cref="ObservableCollection{T}"/> containing <see cref="Stimulus"/>
        /// instances, containing the extracted stimulus.</returns>
        public ObservableCollection<Stimulus> GetDbStimulus()
        {
            var stimuli = new ObservableCollection<Stimulus>();
            lock (_synchObject)
                try
                {
                    _connectionDb.Open();
                    const string queryStat = "SELECT * FROM stat";
                    var cmdStimuli = new SQLiteCommand(queryStat, _connectionDb);
                    var rdrStimuli = cmdStimuli.ExecuteReader();
                    while (rdrStimuli.Read())
                    {
                        // A value that int.Parse cannot read, such as an empty string from a null
                        // column, throws and discards the whole list, so the method returns null.
                        stimuli.Add(new Stimulus
                        {
                            Name = rdrStimuli["stim"].ToString(),
                            Total = int.Parse(rdrStimuli["total"].ToString()),
                            Dif = int.Parse(rdrStimuli["dif"].ToString()),
                            Ignored = int.Parse(rdrStimuli["ignored"].ToString()),
                            Single = int.Parse(rdrStimuli["single"].ToString()),
                            Stable = int.Parse(rdrStimuli["total"].ToString()) - int.Parse(rdrStimuli["single"].ToString()) - int.Parse(rdrStimuli["ignored"].ToString()),
                            Reactions = new ObservableCollection<Reaction>()
                        });
                    }
                    return stimuli;
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    return null;
                }
                finally
                {
                    _connectionDb.Close();
                }
        }

        /// <summary>
        /// Extract reaction for one stimulus, reading row by row from table "resp".
        /// </summary>
        /// <returns>An <see cref="ObservableCollection{T}"/> containing <see cref="Reaction"/>
        /// instances, containing the extracted reactions.</returns>
        public ObservableCollection<Reaction> GetDbReactions(bool isForward)
        {
            // Reads every row of resp; isForward picks which column names the reaction and which
            // names the stimulus.
            lock (_synchObject)
                try
                {
                    _connectionDb.Open();
                    const string queryResp = "SELECT * FROM resp";
                    var cmdReactions = new SQLiteCommand(queryResp, _connectionDb);
                    var rdrReactions = cmdReactions.ExecuteReader();
                    var reactions = new ObservableCollection<Reaction>();
                    while (rdrReactions.Read())
                    {
                        reactions.Add(new Reaction
                        {
                            ReactionName = isForward ? rdrReactions["resp"].ToString() : rdrReactions["stim"].ToString(),
                            Frequency = int.Parse(rdrReactions["cnt"].ToString()),
                            Stimulus = new Stimulus { Name = isForward ? rdrReactions["stim"].ToString() : rdrReactions["resp"].ToString() }
                        });
                    }
                    return reactions;
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    return null;
                }
                finally
                {
                    _connectionDb.Close();
                }
        }
    }
}
