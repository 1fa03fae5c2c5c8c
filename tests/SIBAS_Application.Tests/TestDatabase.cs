/*
 * Builds a throwaway SQLite file in the temp folder with one descr row, two stat rows and six resp
 * rows, and returns its path for DbManager. Only the text "true" or "false" in the forward column
 * differs between calls, so tests get both reading directions from the same data.
 */
using System.Data.SQLite;
using System.IO;

namespace SIBAS_Application.Tests
{
    /// <summary>
    /// A small SIBAS database file with the tables descr, stat and resp.
    /// </summary>
    public static class TestDatabase
    {
        public static string Create(bool isForward)
        {
            // GetTempFileName creates an empty file; SQLite opens an empty file as a new, empty
            // database.
            var path = Path.GetTempFileName();
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                new SQLiteCommand(@"
CREATE TABLE descr(name TEXT, data TEXT, authors TEXT, version TEXT, forward TEXT);
INSERT INTO descr VALUES('СИБАС', '2018', 'Иванова', '1.0', '" + (isForward ? "true" : "false") + @"');
CREATE TABLE stat(stim TEXT, total INTEGER, dif INTEGER, ignored INTEGER, single INTEGER);
INSERT INTO stat VALUES('дом', 10, 4, 1, 2), ('лес', 5, 2, 0, 1);
CREATE TABLE resp(stim TEXT, resp TEXT, cnt INTEGER);
INSERT INTO resp VALUES('дом', 'крыша', 5), ('дом', 'семья', 2), ('дом', 'окно', 1), ('дом', 'уют', 1),
                       ('лес', 'деревья', 4), ('лес', 'грибы', 1);", connection).ExecuteNonQuery();
            }
            // The connection is already disposed here, so the file is closed before the caller
            // opens it.
            return path;
        }
    }
}
