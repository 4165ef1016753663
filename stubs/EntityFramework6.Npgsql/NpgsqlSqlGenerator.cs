// Part of the stand-in for the EntityFramework6.Npgsql provider (see NpgsqlServices.cs): turns
// Entity Framework command trees into PostgreSQL SQL. Each relational node becomes a subquery
// whose columns get fresh names; nested row values are flattened into columns by their property
// path. Store names are lower-cased and quoted, as the schema script creates them unquoted.
// Constants go out as parameters.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace Npgsql
{
    internal sealed class NpgsqlSqlGenerator
    {
        private sealed class Col
        {
            public string Path;
            public string Name;
            public TypeUsage Type;
        }

        private sealed class Rel
        {
            public string Sql;
            public List<Col> Cols;
        }

        private sealed class Scope
        {
            public string Alias;
            public List<Col> Cols;
        }

        private readonly Dictionary<string, Scope> _scopes = new Dictionary<string, Scope>();
        private int _names;

        public Type[] ColumnTypes { get; private set; }

        /// <summary>The names of the columns whose types ColumnTypes gives, where they are read by name.</summary>
        public string[] ColumnNames { get; private set; }
        public Dictionary<string, DbConstantExpression> Constants = new Dictionary<string, DbConstantExpression>();

        public string Generate(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                Rel rel = Relation(query.Query);
                ColumnTypes = rel.Cols.Select(c => ((PrimitiveType)c.Type.EdmType).ClrEquivalentType).ToArray();
                return rel.Sql;
            }
            var function = tree as DbFunctionCommandTree;
            if (function != null)
            {
                EdmFunction f = function.EdmFunction;
                var result = function.ResultType == null ? null : ((CollectionType)function.ResultType.EdmType).TypeUsage;
                if (result != null && result.EdmType is RowType)
                {
                    var columns = ((RowType)result.EdmType).Properties;
                    ColumnNames = columns.Select(c => c.Name).ToArray();
                    ColumnTypes = columns.Select(c => ((PrimitiveType)c.TypeUsage.EdmType).ClrEquivalentType).ToArray();
                }
                else if (result != null)
                    ColumnTypes = new[] { ((PrimitiveType)result.EdmType).ClrEquivalentType };
                return "SELECT * FROM " + Quote(f.Schema) + "." + Quote(f.StoreFunctionNameAttribute ?? f.Name) +
                       "(" + string.Join(", ", f.Parameters.Select(p => "@" + p.Name)) + ")";
            }
            return Modification((DbModificationCommandTree)tree);
        }

        private static string Quote(string name)
        {
            // Names are lower-cased here before they are quoted; the EF6 Npgsql provider itself
            // quotes store identifiers with their case kept.
            return "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        }

        private static string Name(string name)
        {
            return "\"" + name + "\"";
        }

        private string Fresh(string prefix)
        {
            return prefix + (++_names);
        }

        private static string Table(EntitySetBase set)
        {
            return (set.Schema == null ? "" : Quote(set.Schema) + ".") + Quote(set.Table ?? set.Name);
        }

        private static string Join(string prefix, string name)
        {
            return prefix.Length == 0 ? name : (name.Length == 0 ? prefix : prefix + "." + name);
        }

        #region Modifications

        private string Modification(DbModificationCommandTree tree)
        {
            var target = (DbScanExpression)tree.Target.Expression;
            string alias = Fresh("t");
            _scopes[tree.Target.VariableName] = new Scope
            {
                Alias = Name(alias),
                Cols = target.Target.ElementType.Members.OfType<EdmProperty>().Select(p => new Col { Path = p.Name, Name = p.Name.ToLowerInvariant(), Type = p.TypeUsage }).ToList()
            };
            string table = Table(target.Target) + " AS " + Name(alias);
            string sql;
            DbExpression returning;

            var insert = tree as DbInsertCommandTree;
            var update = tree as DbUpdateCommandTree;
            var delete = tree as DbDeleteCommandTree;
            if (insert != null)
            {
                var sets = insert.SetClauses.Cast<DbSetClause>().ToList();
                sql = "INSERT INTO " + table + (sets.Count == 0 ? " DEFAULT VALUES" :
                      " (" + string.Join(", ", sets.Select(s => Quote(((DbPropertyExpression)s.Property).Property.Name))) + ") VALUES (" +
                      string.Join(", ", sets.Select(s => Scalar(s.Value))) + ")");
                returning = insert.Returning;
            }
            else if (update != null)
            {
                var sets = update.SetClauses.Cast<DbSetClause>().ToList();
                sql = "UPDATE " + table + " SET " + string.Join(", ", sets.Select(s => Quote(((DbPropertyExpression)s.Property).Property.Name) + " = " + Scalar(s.Value))) +
                      " WHERE " + Scalar(update.Predicate);
                returning = update.Returning;
            }
            else
            {
                sql = "DELETE FROM " + table + " WHERE " + Scalar(delete.Predicate);
                returning = null;
            }

            if (returning != null)
            {
                var cols = new List<Tuple<string, string, TypeUsage>>();
                Expand(returning, "", cols);
                sql += " RETURNING " + string.Join(", ", cols.Select(c => c.Item2 + " AS " + Name(c.Item1)));
                ColumnTypes = cols.Select(c => ((PrimitiveType)c.Item3.EdmType).ClrEquivalentType).ToArray();
            }
            return sql;
        }

        #endregion

        #region Relations

        private Scope Bind(DbExpressionBinding binding, out Rel rel, out Scope previous)
        {
            rel = Relation(binding.Expression);
            _scopes.TryGetValue(binding.VariableName, out previous);
            var scope = new Scope { Alias = Name(Fresh("t")), Cols = rel.Cols };
            _scopes[binding.VariableName] = scope;
            return scope;
        }

        private void Unbind(string variableName, Scope previous)
        {
            if (previous == null) _scopes.Remove(variableName);
            else _scopes[variableName] = previous;
        }

        private Rel Select(List<Tuple<string, string, TypeUsage>> values, string from)
        {
            var cols = values.Select(v => new Col { Path = v.Item1, Name = Fresh("c"), Type = v.Item3 }).ToList();
            return new Rel
            {
                Sql = "SELECT " + string.Join(", ", values.Select((v, i) => v.Item2 + " AS " + Name(cols[i].Name))) + from,
                Cols = cols
            };
        }

        private Rel Relation(DbExpression e)
        {
            Rel rel;
            Scope previous;
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    {
                        EntitySetBase set = ((DbScanExpression)e).Target;
                        var values = set.ElementType.Members.OfType<EdmProperty>()
                            .Select(p => Tuple.Create(p.Name, Quote(p.Name), p.TypeUsage)).ToList();
                        return Select(values, " FROM " + Table(set));
                    }
                case DbExpressionKind.Filter:
                    {
                        var filter = (DbFilterExpression)e;
                        Scope scope = Bind(filter.Input, out rel, out previous);
                        string sql = "SELECT * FROM (" + rel.Sql + ") AS " + scope.Alias + " WHERE " + Scalar(filter.Predicate);
                        Unbind(filter.Input.VariableName, previous);
                        return new Rel { Sql = sql, Cols = rel.Cols };
                    }
                case DbExpressionKind.Project:
                    {
                        var project = (DbProjectExpression)e;
                        Scope scope = Bind(project.Input, out rel, out previous);
                        var values = new List<Tuple<string, string, TypeUsage>>();
                        Expand(project.Projection, "", values);
                        Rel result = Select(values, " FROM (" + rel.Sql + ") AS " + scope.Alias);
                        Unbind(project.Input.VariableName, previous);
                        return result;
                    }
                case DbExpressionKind.Sort:
                case DbExpressionKind.Skip:
                    {
                        var sort = e as DbSortExpression;
                        var skip = e as DbSkipExpression;
                        DbExpressionBinding input = sort != null ? sort.Input : skip.Input;
                        Scope scope = Bind(input, out rel, out previous);
                        string sql = "SELECT * FROM (" + rel.Sql + ") AS " + scope.Alias + " ORDER BY " +
                                     string.Join(", ", (sort != null ? sort.SortOrder : skip.SortOrder).Select(k => Scalar(k.Expression) + (k.Ascending ? " ASC" : " DESC")));
                        if (skip != null)
                            sql += " OFFSET " + Scalar(skip.Count);
                        Unbind(input.VariableName, previous);
                        return new Rel { Sql = sql, Cols = rel.Cols };
                    }
                case DbExpressionKind.Limit:
                    {
                        var limit = (DbLimitExpression)e;
                        rel = Relation(limit.Argument);
                        return new Rel { Sql = "SELECT * FROM (" + rel.Sql + ") AS " + Name(Fresh("t")) + " LIMIT " + Scalar(limit.Limit), Cols = rel.Cols };
                    }
                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                    {
                        var join = (DbJoinExpression)e;
                        return Pair(join.Left, join.Right, e.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN " : " LEFT JOIN ", join.JoinCondition);
                    }
                case DbExpressionKind.CrossApply:
                case DbExpressionKind.OuterApply:
                    {
                        var apply = (DbApplyExpression)e;
                        return Pair(apply.Input, apply.Apply, e.ExpressionKind == DbExpressionKind.CrossApply ? " INNER JOIN LATERAL " : " LEFT JOIN LATERAL ", null);
                    }
                case DbExpressionKind.UnionAll:
                    {
                        var union = (DbUnionAllExpression)e;
                        Rel left = Relation(union.Left);
                        Rel right = Relation(union.Right);
                        var values = left.Cols.Select(c => Tuple.Create(c.Path, Name(c.Name), c.Type)).ToList();
                        return Select(values, " FROM (" + left.Sql + ") AS " + Name(Fresh("t")) + " UNION ALL SELECT " +
                                              string.Join(", ", left.Cols.Select(c => Name(right.Cols.First(r => r.Path == c.Path).Name))) +
                                              " FROM (" + right.Sql + ") AS " + Name(Fresh("t")));
                    }
                default:
                    // Relational kinds missing from this switch, such as GroupBy and Distinct,
                    // throw NotSupportedException in this stub, while the provider translates them
                    // into SQL.
                    throw new NotSupportedException("Expression kind " + e.ExpressionKind + " is not supported.");
            }
        }

        /// <summary>
        /// Joins two inputs, the second bound while the first is in scope (so an apply's input may
        /// refer to the first); no condition means ON TRUE. The columns of each keep their paths
        /// under its variable's name.
        /// </summary>
        private Rel Pair(DbExpressionBinding first, DbExpressionBinding second, string kind, DbExpression condition)
        {
            Rel firstRel, secondRel;
            Scope previousFirst, previousSecond;
            Scope firstScope = Bind(first, out firstRel, out previousFirst);
            Scope secondScope = Bind(second, out secondRel, out previousSecond);
            var values = new[] { Tuple.Create(first.VariableName, firstScope), Tuple.Create(second.VariableName, secondScope) }
                .SelectMany(input => input.Item2.Cols.Select(c => Tuple.Create(Join(input.Item1, c.Path), input.Item2.Alias + "." + Name(c.Name), c.Type))).ToList();
            Rel result = Select(values, " FROM (" + firstRel.Sql + ") AS " + firstScope.Alias + kind + "(" + secondRel.Sql + ") AS " +
                                        secondScope.Alias + " ON " + (condition == null ? "TRUE" : Scalar(condition)));
            Unbind(second.VariableName, previousSecond);
            Unbind(first.VariableName, previousFirst);
            return result;
        }

        #endregion

        #region Scalars

        /// <summary>Adds a column for each primitive value that e holds, named by its path.</summary>
        private void Expand(DbExpression e, string prefix, List<Tuple<string, string, TypeUsage>> values)
        {
            if (e.ResultType.EdmType is PrimitiveType)
            {
                values.Add(Tuple.Create(prefix, Scalar(e), e.ResultType));
                return;
            }
            var instance = e as DbNewInstanceExpression;
            if (instance != null)
            {
                var members = ((StructuralType)e.ResultType.EdmType).Members.Where(m => m is EdmProperty).ToList();
                for (int i = 0; i < instance.Arguments.Count; i++)
                    Expand(instance.Arguments[i], Join(prefix, members[i].Name), values);
                return;
            }
            string path;
            Scope scope = Resolve(e, out path);
            foreach (Col col in scope.Cols.Where(c => path.Length == 0 || c.Path == path || c.Path.StartsWith(path + ".")))
                values.Add(Tuple.Create(Join(prefix, col.Path.Substring(path.Length).TrimStart('.')), scope.Alias + "." + Name(col.Name), col.Type));
        }

        private Scope Resolve(DbExpression e, out string path)
        {
            path = "";
            while (e.ExpressionKind == DbExpressionKind.Property)
            {
                var property = (DbPropertyExpression)e;
                path = Join(property.Property.Name, path);
                e = property.Instance;
            }
            if (e.ExpressionKind != DbExpressionKind.VariableReference)
                throw new NotSupportedException("A property of " + e.ExpressionKind + " is not supported.");
            return _scopes[((DbVariableReferenceExpression)e).VariableName];
        }

        private string Scalar(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant:
                    {
                        string name = "p__c" + Constants.Count;
                        Constants[name] = (DbConstantExpression)e;
                        return "@" + name;
                    }
                case DbExpressionKind.Null:
                    return "CAST(NULL AS " + NpgsqlProviderManifest.SqlTypeOf(((PrimitiveType)e.ResultType.EdmType).PrimitiveTypeKind) + ")";
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Property:
                case DbExpressionKind.VariableReference:
                    {
                        string path;
                        Scope scope = Resolve(e, out path);
                        return scope.Alias + "." + Name(scope.Cols.First(c => c.Path == path).Name);
                    }
                case DbExpressionKind.Equals: return Binary(e, " = ");
                case DbExpressionKind.NotEquals: return Binary(e, " <> ");
                case DbExpressionKind.LessThan: return Binary(e, " < ");
                case DbExpressionKind.LessThanOrEquals: return Binary(e, " <= ");
                case DbExpressionKind.GreaterThan: return Binary(e, " > ");
                case DbExpressionKind.GreaterThanOrEquals: return Binary(e, " >= ");
                case DbExpressionKind.And: return Binary(e, " AND ");
                case DbExpressionKind.Or: return Binary(e, " OR ");
                case DbExpressionKind.Not: return "(NOT " + Scalar(((DbNotExpression)e).Argument) + ")";
                case DbExpressionKind.IsNull: return "(" + Scalar(((DbIsNullExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.Like:
                    {
                        var like = (DbLikeExpression)e;
                        return "(" + Scalar(like.Argument) + " LIKE " + Scalar(like.Pattern) +
                               (like.Escape.ExpressionKind == DbExpressionKind.Null ? "" : " ESCAPE " + Scalar(like.Escape)) + ")";
                    }
                case DbExpressionKind.Case:
                    {
                        var c = (DbCaseExpression)e;
                        return "CASE" + string.Concat(c.When.Select((w, i) => " WHEN " + Scalar(w) + " THEN " + Scalar(c.Then[i]))) +
                               " ELSE " + Scalar(c.Else) + " END";
                    }
                case DbExpressionKind.Cast:
                    return "CAST(" + Scalar(((DbCastExpression)e).Argument) + " AS " +
                           NpgsqlProviderManifest.SqlTypeOf(((PrimitiveType)e.ResultType.EdmType).PrimitiveTypeKind) + ")";
                default:
                    // Arithmetic, canonical function calls and the other scalar kinds missing from
                    // this switch throw here, while the provider translates them.
                    throw new NotSupportedException("Expression kind " + e.ExpressionKind + " is not supported.");
            }
        }

        private string Binary(DbExpression e, string op)
        {
            var binary = (DbBinaryExpression)e;
            return "(" + Scalar(binary.Left) + op + Scalar(binary.Right) + ")";
        }

        #endregion
    }
}
