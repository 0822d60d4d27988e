/*
 * Opens one connection from the single command-line argument; every command below shares it, and
 * the outer using block closes it at the end. The table is dropped and recreated outside any
 * transaction, so each run starts empty. The three inserts run inside one transaction through a
 * single command whose parameter objects are reused, and the select runs after the commit. Exit
 * code 2 means a wrong argument count and 0 a completed run.
 */
using System;
using System.Data;
using BriveNia.SuiteAnalyticsConnect;

// Connects with the connection string given on the command line, writes a few rows inside a
// transaction, reads them back and lists the tables the server reports.
class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example \"host=127.0.0.1;port=19986;user id=...;password=...\"");
            return 2;
        }
        using (OpenAccessConnection connection = new OpenAccessConnection(args[0]))
        {
            connection.Open();
            Console.WriteLine("Connected to {0}, server version {1}", connection.DataSource, connection.ServerVersion);
            new OpenAccessCommand("DROP TABLE IF EXISTS example_fruit", connection).ExecuteNonQuery();
            new OpenAccessCommand("CREATE TABLE example_fruit (id INTEGER PRIMARY KEY, name VARCHAR(40), price DECIMAL(8,2))", connection).ExecuteNonQuery();

            using (OpenAccessTransaction transaction = connection.BeginTransaction())
            {
                // Passing the transaction here ties every ExecuteNonQuery of this command to it,
                // so the inserted rows are part of the commit below.
                OpenAccessCommand insert = new OpenAccessCommand("INSERT INTO example_fruit VALUES (?, ?, ?)", connection, transaction);
                OpenAccessParameter id = insert.Parameters.Add("id", OpenAccessDbType.Int);
                OpenAccessParameter name = insert.Parameters.Add("name", OpenAccessDbType.VarChar, 40);
                OpenAccessParameter price = insert.Parameters.Add("price", OpenAccessDbType.Decimal);
                string[] names = { "apple", "pear", "plum" };
                for (int i = 0; i < names.Length; i++)
                {
                    id.Value = i + 1;
                    name.Value = names[i];
                    // For ids 1 to 3 the prices come out as 1.25, 2.50 and 3.75.
                    price.Value = 1.25m * (i + 1);
                    insert.ExecuteNonQuery();
                }
                transaction.Commit();
            }

            using (IDataReader reader = new OpenAccessCommand("SELECT id, name, price FROM example_fruit ORDER BY id", connection).ExecuteReader())
            {
                while (reader.Read())
                {
                    Console.WriteLine("{0} {1} {2}", reader.GetInt32(0), reader.GetString(1), reader.GetDecimal(2));
                }
            }

            // The second restriction limits the listing to schema "public"; the first, null, sets
            // no catalog.
            foreach (DataRow row in connection.GetSchema("Tables", new string[] { null, "public" }).Rows)
            {
                Console.WriteLine("table {0}", row["TABLE_NAME"]);
            }
        }
        return 0;
    }
}
