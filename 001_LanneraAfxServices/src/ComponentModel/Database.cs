using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;

namespace Lannera.Afx.ComponentModel
{
    /// <summary>
    /// Base of the data-access classes: holds one Entity Framework context and gives the common
    /// reads and writes over its sets.
    /// </summary>
    public class Database<TContext> where TContext : DbContext
    {
        public Database(TContext context)
        {
            Context = context;
        }

        public TContext Context { get; private set; }

        /// <summary>
        /// Finds an entity by its single key. The id is converted to the key's type first, so a
        /// long may be given for an int key.
        /// </summary>
        public T GetByID<T>(object id) where T : class
        {
            var objectContext = ((IObjectContextAdapter)Context).ObjectContext;
            var keyType = objectContext.CreateObjectSet<T>().EntitySet.ElementType.KeyMembers[0].TypeUsage.EdmType as System.Data.Entity.Core.Metadata.Edm.PrimitiveType;
            return Context.Set<T>().Find(Convert.ChangeType(id, keyType.ClrEquivalentType));
        }

        /// <summary>
        /// Filters, orders and eagerly loads the comma-separated includeProperties. Any argument
        /// may be null.
        /// </summary>
        public IQueryable<T> Get<T>(Expression<Func<T, bool>> filter, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy, string includeProperties) where T : class
        {
            IQueryable<T> query = Context.Set<T>();
            if (filter != null)
                query = query.Where(filter);
            foreach (var include in (includeProperties ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                query = query.Include(include.Trim());
            return orderBy != null ? orderBy(query) : query;
        }

        public void Insert<T>(T entity) where T : class
        {
            Context.Set<T>().Add(entity);
        }

        public void Update<T>(T entity) where T : class
        {
            Context.Entry(entity).State = EntityState.Modified;
        }

        public void Save()
        {
            Context.SaveChanges();
        }
    }
}
