/*
 * Generic data access over the entity context for any entity class T. Every method creates its own
 * BrivoRiaEntities, works through Set<T>(), and disposes the context before returning, so returned
 * entities are detached and no context is shared between calls. Add methods report success as a
 * bool and keep the exception message in LastError. Queries call ToList inside the using block so
 * the results outlive the context.
 */
using BrivoRia.DB.EF;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace BrivoRia.DB.Repositories
{
    public class RepositoryBase<T> where T : class
    {
        /// <summary>
        /// Set to empty by a successful add and to the exception message by a failed add or
        /// filtered query. A successful query leaves it unchanged.
        /// </summary>
        public string LastError { get;  private set; }
        /// <summary>
        /// Inserts one item with its own SaveChanges. Any exception, including a constraint
        /// violation, returns false instead of being thrown.
        /// </summary>
        public virtual bool Add(T item)
        {
            try
            {
                using (BrivoRiaEntities context = new BrivoRiaEntities())
                {
                    context.Set<T>().Add(item);
                    context.SaveChanges();
                }

                LastError = string.Empty;
                return true;
            }
            catch (Exception exp)
            {
                LastError = exp.Message;
                return false;
            }
        }
        /// <summary>
        /// All items go through a single SaveChanges, so one failing row makes the whole call
        /// return false.
        /// </summary>
        public virtual bool AddRange(T[] items)
        {
            try
            {
                using (BrivoRiaEntities context = new BrivoRiaEntities())
                {
                    context.Set<T>().AddRange(items);
                    context.SaveChanges();
                }

                LastError = string.Empty;
                return true;
            }
            catch (Exception exp)
            {
                LastError = exp.Message;
                return false;
            }
        }
        /// <summary>
        /// Same flow as Add, but awaits SaveChangesAsync before disposing the context.
        /// </summary>
        public virtual async Task<bool> AddAsync(T item)
        {
            try
            {
                using (BrivoRiaEntities context = new BrivoRiaEntities())
                {
                    context.Set<T>().Add(item);
                    await context.SaveChangesAsync();
                }

                LastError = string.Empty;
                return true;
            }
            catch (Exception exp)
            {
                LastError = exp.Message;
                return false;
            }
        }
        public virtual async Task<bool> AddRangeAsync(T[] items)
        {
            try
            {
                using (BrivoRiaEntities context = new BrivoRiaEntities())
                {
                    context.Set<T>().AddRange(items);
                    await context.SaveChangesAsync();
                }

                LastError = string.Empty;
                return true;
            }
            catch (Exception exp)
            {
                LastError = exp.Message;
                return false;
            }
        }
        public IEnumerable<T> GetAll(Expression<Func<T, bool>> predicate)
        {
            try
            {
                using (BrivoRiaEntities context = new BrivoRiaEntities())
                {
                    // The predicate is translated to SQL and run by ToList before disposal. A
                    // failure returns null, not an empty list.
                    return context.Set<T>().Where(predicate).ToList();
                }
            }
            catch (Exception exp)
            {
                LastError = exp.Message;
                return null;
            }
        }
        public IEnumerable<T> GetAll()
        {
            // Has no try/catch, so exceptions reach the caller and LastError is not touched.
            using (BrivoRiaEntities context = new BrivoRiaEntities())
            {
                return  context.Set<T>().ToList();
            }
        }

        /// <summary>
        /// The base Update has no body and UpdateAsync returns 0. WorkstationRequestRepository
        /// overrides both.
        /// </summary>
        public virtual void Update(T item)
        {
        }

        public virtual async Task<int> UpdateAsync(T item)
        {
            return 0;
        }

    }
}
