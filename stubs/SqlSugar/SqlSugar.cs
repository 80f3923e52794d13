// Stand-in for SqlSugar (the ORM, not served here): the calls DB and the DAOs make, as SQL over System.Data.SQLite, every value a parameter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    public enum DbType { Sqlite }

    public enum InitKeyType { Attribute }

    public enum SqlWith { RowLock }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsNullable { get; set; }
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public InitKeyType InitKeyType { get; set; }
    }

    /// <summary>
    /// Table = class name, columns = public properties. Each command opens and closes its own connection.
    /// </summary>
    public class SqlSugarClient
    {
        private readonly ConnectionConfig config;

        public SqlSugarClient(ConnectionConfig config)
        {
            this.config = config;
        }

        public CodeFirst CodeFirst { get { return new CodeFirst(this); } }

        public Queryable<T> Queryable<T>() where T : class, new() { return new Queryable<T>(this); }

        public Insertable<T> Insertable<T>(T row) where T : class, new() { return new Insertable<T>(this, row); }

        public Updateable<T> Updateable<T>(T row) where T : class, new() { return new Updateable<T>(this, row); }

        public Updateable<T> Updateable<T>() where T : class, new() { return new Updateable<T>(this, null); }

        public Deleteable<T> Deleteable<T>() where T : class, new() { return new Deleteable<T>(this); }

        internal int Execute(string sql, IList<object> values)
        {
            using (var con = new SQLiteConnection(config.ConnectionString))
            using (var cmd = Command(con, sql, values))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        internal List<T> Read<T>(string sql, IList<object> values) where T : new()
        {
            var rows = new List<T>();
            using (var con = new SQLiteConnection(config.ConnectionString))
            using (var cmd = Command(con, sql, values))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var p = typeof(T).GetProperty(reader.GetName(i));
                        if (p != null && !reader.IsDBNull(i))
                            p.SetValue(row, Convert.ChangeType(reader.GetValue(i), p.PropertyType));
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static SQLiteCommand Command(SQLiteConnection con, string sql, IList<object> values)
        {
            con.Open();
            var cmd = new SQLiteCommand(sql, con);
            for (int i = 0; i < values.Count; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }
    }

    /// <summary>
    /// Names and values from the row classes and from the expressions the callers write.
    /// </summary>
    internal static class Sql
    {
        public static PropertyInfo[] Columns(Type t) { return t.GetProperties(); }

        public static SugarColumnAttribute Attr(PropertyInfo p)
        {
            return p.GetCustomAttribute<SugarColumnAttribute>() ?? new SugarColumnAttribute();
        }

        public static string Key(Type t) { return Columns(t).First(p => Attr(p).IsPrimaryKey).Name; }

        public static string Member(Expression e)
        {
            while (e is UnaryExpression u)
                e = u.Operand;
            return ((MemberExpression)e).Member.Name;
        }

        public static object Value(Expression e) { return Expression.Lambda(e).Compile().DynamicInvoke(); }

        /// <summary>
        /// `it.Member == expression`: the column and the evaluated right side.
        /// </summary>
        public static KeyValuePair<string, object> Equal(LambdaExpression where)
        {
            var eq = (BinaryExpression)where.Body;
            if (eq.NodeType != ExpressionType.Equal)
                throw new NotSupportedException("Only it.Member == value is supported: " + where);
            return new KeyValuePair<string, object>(Member(eq.Left), Value(eq.Right));
        }
    }

    public class CodeFirst
    {
        private readonly SqlSugarClient client;

        internal CodeFirst(SqlSugarClient client) { this.client = client; }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS: the key from the attribute, NOT NULL unless IsNullable.
        /// </summary>
        public void InitTables(Type type)
        {
            var cols = Sql.Columns(type).Select(p =>
            {
                var t = p.PropertyType;
                // Only string, double, int, long and bool get a column type. SqlSugar also maps
                // types such as DateTime and decimal, which throw NotSupportedException here.
                var kind = t == typeof(string) ? "TEXT" : t == typeof(double) ? "REAL"
                    : t == typeof(int) || t == typeof(long) || t == typeof(bool) ? "INTEGER"
                    : throw new NotSupportedException("Column type " + t);
                var a = Sql.Attr(p);
                return $"\"{p.Name}\" {kind}{(a.IsPrimaryKey ? " PRIMARY KEY" : "")}{(a.IsNullable ? "" : " NOT NULL")}";
            });
            // SqlSugar's InitTables also adds missing columns to a table that already exists; this
            // stub leaves an existing table as it stands.
            client.Execute($"CREATE TABLE IF NOT EXISTS \"{type.Name}\" ({string.Join(", ", cols)})", new object[0]);
        }
    }

    public class Queryable<T> : IEnumerable<T> where T : class, new()
    {
        private readonly SqlSugarClient client;

        internal Queryable(SqlSugarClient client) { this.client = client; }

        /// <summary>
        /// The row with this primary key, else null.
        /// </summary>
        public T InSingle(object key)
        {
            return client.Read<T>($"SELECT * FROM \"{typeof(T).Name}\" WHERE \"{Sql.Key(typeof(T))}\" = @p0", new[] { key }).FirstOrDefault();
        }

        public List<T> ToList() { return client.Read<T>($"SELECT * FROM \"{typeof(T).Name}\"", new object[0]); }

        public IEnumerator<T> GetEnumerator() { return ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Insertable<T> where T : class, new()
    {
        private readonly SqlSugarClient client;
        private readonly T row;

        internal Insertable(SqlSugarClient client, T row)
        {
            this.client = client;
            this.row = row;
        }

        public int ExecuteCommand()
        {
            var cols = Sql.Columns(typeof(T));
            var names = string.Join(", ", cols.Select(p => $"\"{p.Name}\""));
            var marks = string.Join(", ", cols.Select((p, i) => "@p" + i));
            return client.Execute($"INSERT INTO \"{typeof(T).Name}\" ({names}) VALUES ({marks})", cols.Select(p => p.GetValue(row)).ToList());
        }
    }

    public class Updateable<T> where T : class, new()
    {
        private readonly SqlSugarClient client;
        private List<KeyValuePair<string, object>> sets = new List<KeyValuePair<string, object>>();
        private KeyValuePair<string, object> where;

        /// <summary>
        /// A row sets every column but the key (a table of the key alone sets the key to itself).
        /// </summary>
        internal Updateable(SqlSugarClient client, T row)
        {
            this.client = client;
            if (row == null)
                return;
            var cols = Sql.Columns(typeof(T)).Where(p => !Sql.Attr(p).IsPrimaryKey).ToList();
            foreach (var p in cols.Count > 0 ? cols : Sql.Columns(typeof(T)).ToList())
                sets.Add(new KeyValuePair<string, object>(p.Name, p.GetValue(row)));
        }

        /// <summary>
        /// Only the columns assigned in `it => new T { Col = value }`.
        /// </summary>
        public Updateable<T> SetColumns(Expression<Func<T, T>> columns)
        {
            sets = ((MemberInitExpression)columns.Body).Bindings.Cast<MemberAssignment>()
                .Select(b => new KeyValuePair<string, object>(b.Member.Name, Sql.Value(b.Expression))).ToList();
            return this;
        }

        /// <summary>
        /// SqlSugar accepts any boolean expression here. This stub accepts only it.Member == value:
        /// another operator throws NotSupportedException, and a body that is not a binary
        /// expression throws InvalidCastException.
        /// </summary>
        public Updateable<T> Where(Expression<Func<T, bool>> expression)
        {
            where = Sql.Equal(expression);
            return this;
        }

        /// <summary>
        /// Without a prior Where, where is a default pair with a null key, so the WHERE names no
        /// real column. SqlSugar would instead match a row-based update on the row's primary key.
        /// </summary>
        public int ExecuteCommand()
        {
            var set = string.Join(", ", sets.Select((s, i) => $"\"{s.Key}\" = @p{i}"));
            var values = sets.Select(s => s.Value).Concat(new[] { where.Value }).ToList();
            return client.Execute($"UPDATE \"{typeof(T).Name}\" SET {set} WHERE \"{where.Key}\" = @p{sets.Count}", values);
        }
    }

    public class Deleteable<T> where T : class, new()
    {
        private readonly SqlSugarClient client;
        private string column;
        private object value;

        internal Deleteable(SqlSugarClient client) { this.client = client; }

        /// <summary>
        /// Deletes the rows whose column holds the value (without it: every row).
        /// </summary>
        public Deleteable<T> In(Expression<Func<T, object>> column, object value)
        {
            this.column = Sql.Member(column.Body);
            this.value = value;
            return this;
        }

        /// <summary>
        /// A locking hint, nothing to SQLite.
        /// </summary>
        public Deleteable<T> With(SqlWith lockHint) { return this; }

        public int ExecuteCommand()
        {
            var sql = $"DELETE FROM \"{typeof(T).Name}\"";
            if (column == null)
                return client.Execute(sql, new object[0]);
            return client.Execute(sql + $" WHERE \"{column}\" = @p0", new[] { value });
        }
    }
}
