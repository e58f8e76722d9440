namespace Valsadex.Data.Mongo
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;
    using MongoDB.Bson;
    using MongoDB.Driver;
    using Valsadex.Common.Exceptions.Database;
    using Valsadex.Data.API;
    using Valsadex.Data.Mongo.Configuration;
    using Valsadex.Domain.Models;


    /// <summary>
    /// Generic repository that provides basic CRUD and common data access operations for specific entity.
    /// </summary>
    /// <typeparam name="TEntity">Type of the entity that derives from <see cref="Entity"/>.</typeparam>
    public class GenericRepository<TEntity>
        where TEntity : Entity
    {
        /// <summary>
        /// The session comes from the database context and is only read here, never created or
        /// disposed, so its lifetime belongs to the context.
        /// </summary>
        protected readonly IClientSessionHandle session;



        /// <summary>
        /// Gets an actual mongo collection for the repository to execute required operations upon.
        /// </summary>
        protected IMongoCollection<TEntity> Collection { get; private set; }



        /// <summary>
        /// Default constructor that accepts database context to utilize for connectivity.
        /// </summary>
        /// <param name="dbContext">Concrete instance of the database context that provides access to the database collection.</param>
        public GenericRepository(IMongoDBContext dbContext)
        {
            // Both lookups are inside one try, so a failure in either leaves no half-built
            // repository. Configuration problems become ConfigurationException and anything else
            // becomes DatabaseException, each tagged with the entity type name.
            try
            {
                this.session = dbContext.Session;
                this.Collection = dbContext.DbCollection<TEntity>();
            }
            catch (MongoConfigurationException mce)
            {
                // This catch has to stay above the general Exception catch. C# rejects a specific
                // catch placed after a broader one that already handles it.
                throw new ConfigurationException("Mongo Collection creation/ configuration failure", mce, "Repository Init", typeof(TEntity).Name);
            }
            catch (Exception e)
            {
                throw new DatabaseException("Unhandled exception", e, "Repository Init", typeof(TEntity).Name);
            }
        }



        #region Create Operations

        /// <summary>
        /// Default method for inserting new value of the entity.
        /// </summary>
        /// <param name="entity">Entity to be inserted.</param>
        public virtual async Task<TEntity> Add(TEntity entity)
        {
            try
            {
                // Each call to DateTime.Now reads the clock separately, so CreatedDate and
                // LastUpdatedDate can differ by a few ticks. Both values are local time, not UTC.
                entity.CreatedDate = DateTime.Now;
                entity.LastUpdatedDate = DateTime.Now;
                // The caller's entity is mutated and then returned, so the returned object is the
                // same instance that was passed in, with its timestamps now set.
                await this.Collection.InsertOneAsync(entity);
                return entity;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Add", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Add", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Raw method for inserting multiple new values of the entity.
        /// </summary>
        /// <param name="entities">Multiple Entities to be inserted.</param>
        public async Task Add(List<TEntity> entities)
        {
            try
            {
                // The timestamps are written onto the caller's own list items before the insert.
                // If the insert then fails, those objects still carry the new dates.
                entities.ForEach(entity =>
                {
                    entity.CreatedDate = DateTime.Now;
                    entity.LastUpdatedDate = DateTime.Now;
                });
                
                // InsertManyAsync is ordered by default. It stops at the first failing document,
                // and documents inserted before that one remain stored even though this method
                // throws.
                await this.Collection.InsertManyAsync(entities);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Add many", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Add many", typeof(TEntity).Name);
            }
        }

        #endregion
        

        #region Read Operations

        /// <summary>
        /// Basic operation that retrieves the list of entities using the provided criteria.
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <returns>List of entities matching the criteria.</returns>
        public async Task<List<TEntity>> GetAll(Expression<Func<TEntity, bool>> criteria)
        {
            try
            {
                // No match yields an empty list, not null.
                var result = await Collection.Find(criteria).ToListAsync();
                return result;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get all", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get all", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Basic operation that retrieves the list of entities using the provided criteria.
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <param name="projectionDefinition">An expression that defines the return fields.</param>
        /// <returns>List of entities matching the criteria.</returns>
        public async Task<List<TEntity>> GetAll(Expression<Func<TEntity, bool>> criteria, ProjectionDefinition<TEntity> projectionDefinition)
        {
            try
            {
                // The projected document is deserialized back into TEntity, so any field the
                // projection leaves out comes back as that member's default value, not as its
                // stored value.
                var result = await Collection.Find(criteria).Project<TEntity>(projectionDefinition).ToListAsync();
                return result;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get all", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get all sorted by specific field", typeof(TEntity).Name);
            }
        }

        /// <summary>
        /// Operation that retrieves list of specific field values, using the ProjectionDefinition with Select clause.
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <param name="projectionDefinition">An expression that defines the return fields.</param>
        /// <returns></returns>
        public async Task<List<TSource>> GetAll<TSource>(Expression<Func<TEntity, bool>> criteria, ProjectionDefinition<TEntity, TSource> projectionDefinition)
        {
            try
            {
                // Unlike the overload above, the result type comes from the projection itself, so
                // TSource can be a single field type or any shape the projection builds.
                var result = await Collection.Find(criteria).Project(projectionDefinition).ToListAsync();
                return result;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get all", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get all sorted by specific field", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Basic operation that retrieves the list of entities using the provided criteria.
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <param name="sort">A sorting criteria</param>
        /// <returns>List of entities matching the criteria.</returns>
        public async Task<List<TEntity>> GetAll(Expression<Func<TEntity, bool>> criteria, SortDefinition<TEntity> sort)
        {
            try
            {
                // Only the sort is applied here. There is no limit, so every matching document is
                // loaded into memory.
                var result = await Collection.Find(criteria).Sort(sort).ToListAsync();
                return result;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get all", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get all", typeof(TEntity).Name);
            }
        }
        
        
        /// <summary>
        /// Basic operation that retrieves the distinct value list of the provided field
        /// </summary>
        /// <param name="field">An expression that defines the field name.</param>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <returns>List of distinct values with expected field.</returns>
        public async Task<List<TField>> GetAllDistincValues<TField>(Expression<Func<TEntity, TField>> field, Expression<Func<TEntity, bool>> criteria)
        {
            try
            {
                // Each distinct value of the field appears once among the documents that match
                // criteria. The order of the values is not guaranteed.
                var fieldValues = await Collection.Distinct(field, criteria).ToListAsync();
                
                return fieldValues;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get all distinct fields", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get all distinct fields", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Basic operation that retrieves first value that matches all <see cref="Entity"/> properties.
        /// </summary>
        /// <param name="criteria">Entity that defines the query parameters.</param>
        /// <returns>Single value matching the query parameters.</returns>
        public async Task<TEntity> Get(Expression<Func<TEntity, bool>> criteria)
        {
            try
            {
                // With no sort, which of several matching documents comes first is left to the
                // server. The result is null when nothing matches.
                var entity = await Collection.Find(criteria).FirstOrDefaultAsync();
                return entity;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get", typeof(TEntity).Name);
            }
        }
        
        
        /// <summary>
        /// Basic operation that retrieves last (latest) value that matches all <see cref="Entity"/> properties.
        /// </summary>
        /// <param name="criteria">Entity that defines the query parameters.</param>
        /// <returns>Instance of the matching entity</returns>
        public async Task<TEntity> GetLast(Expression<Func<TEntity, bool>> criteria)
        {
            try
            {
                // The newest document is chosen by CreatedDate, which Add sets. Documents written
                // through ReplaceOrInsert or BultWrite get no stamp from this class. When several
                // documents share the same CreatedDate, which one is returned is not fixed.
                var entity = await Collection
                    .Find(criteria)
                    .SortByDescending(f => f.CreatedDate)
                    .Limit(1)
                    .FirstOrDefaultAsync();

                return entity;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get", typeof(TEntity).Name);
            }
        }
        
        
        /// <summary>
        /// Basic operation that retrieves first value that matches all <see cref="Entity"/> properties.
        /// </summary>
        /// <param name="criteria">Entity that defines the query parameters.</param>
        /// <param name="fieldsToExclude">List of fields to be excluded from the result.</param>
        /// <returns>Single value matching the query parameters.</returns>
        public async Task<TEntity> Get(Expression<Func<TEntity, bool>> criteria, ProjectionDefinition<TEntity> fieldsToExclude)
        {
            try
            {
                // The parameter is named for exclusions, but any projection is accepted. Fields
                // left out come back as defaults on the deserialized TEntity.
                var entity = await Collection.Find(criteria).Project<TEntity>(fieldsToExclude).FirstOrDefaultAsync();
                return entity;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get", typeof(TEntity).Name);
            }
        }
        
        
        /// <summary>
        /// Basic operation that retrieves value using filter definition.
        /// </summary>
        /// <param name="criteria">Filter definition to be used as search criteria.</param>
        /// <returns>Single value matching the query parameters.</returns>
        public async Task<TEntity> Get(FilterDefinition<TEntity> criteria)
        {
            try
            {
                // The filter is passed to the driver unchanged. An empty filter matches every
                // document, so the first document of the collection is returned.
                var entity = await Collection.Find(criteria).FirstOrDefaultAsync();
                return entity;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get by filter", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get by filter", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Basic operation that retrieves nested value within the entity. Resulting document contains same '_id' value but a single value property with the requested data.
        /// </summary>
        /// <param name="filter">Search criteria.</param>
        /// <param name="nestedProperty">Expression definition that defines property path to extract.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <typeparam name="TProperty">Nested property data type.</typeparam>
        /// <returns>A single data type having the entity value at the nested catalog path.</returns>
        /// <exception cref="ConnectionTimeoutException"><c>ConnectionTimeoutException</c> on network timeout.</exception>
        /// <exception cref="DatabaseException"><c>DatabaseException</c> for all other unhandled exception, containing the details.</exception>
        public virtual async Task<TProperty> GetSinglePropertyValue<TProperty>(Expression<Func<TEntity, bool>> filter, Expression<Func<TEntity, TProperty>> nestedProperty, CancellationToken ct = default)
        {
            try
            {
                // This is the only read that passes the context's session, so it runs inside that
                // session and can see writes made earlier in the same session. Every other method
                // here runs outside it. A cancelled ct surfaces as an OperationCanceledException,
                // which the general catch below wraps into a DatabaseException rather than letting
                // it propagate as a cancellation.
                var entityProperty = await Collection.Find(session, filter).Project(nestedProperty).FirstOrDefaultAsync(ct);
                return entityProperty;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get single property value", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                // The operation label includes the projected type name, for example "Get single
                // property value for String", so failures can be told apart by property type.
                throw new DatabaseException("Unhandled exception", ex, $"Get single property value for {typeof(TProperty).Name}", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Basic operation that retrieves <see cref="Entity"/> value using <see cref="Entity"/> Id field.
        /// </summary>
        /// <param name="id">Unique Id for the requested value.</param>
        /// <returns>Entity <see cref="Entity"/> matching the query parameters.</returns>
        public virtual Task<TEntity> GetById(string id)
        {
            // The driver translates Equals into an equality filter on the mapped Id field. Null is
            // returned when no document has this id.
            return Get((e) => e.Id.Equals(id));
        }

        
        /// <summary>
        /// Basic operation that retrieves last (newest) record by specified field criteria.
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <param name="field">An expression that defines the field name.</param>
        /// <returns>Single item with the latest date value.</returns>
        public async Task<TEntity> GetLastRecord(Expression<Func<TEntity, bool>> criteria, Expression<Func<TEntity, object>> field)
        {
            try
            {
                // The sort key is typed as object so any member can be used. In descending order,
                // documents where the field is null or missing sort after those that have a value.
                var entity = await Collection
                    .Find(criteria)
                    .SortByDescending(field)
                    .FirstOrDefaultAsync();

                return entity;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get last record", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get last record", typeof(TEntity).Name);
            }
        }
        
        
        /// <summary>
        /// Basic operation that retrieves the single value using the provided filter with projection.
        /// </summary>
        /// <param name="criteria">A filter definition that defines the query parameters.</param>
        /// <param name="projection">An expression that defines the return fields.</param>
        /// <returns>Requested object type from the projection method.</returns>
        public async Task<TSource> GetObjectByProjection<TSource>(Expression<Func<TEntity, bool>> criteria, ProjectionDefinition<TEntity, TSource> projection)
        {
            try
            {
                // Null, or the default of TSource, is returned when nothing matches.
                var entity = await Collection.Find(criteria).Project(projection).FirstOrDefaultAsync();
                return entity;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get one by projection", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get one by projection", typeof(TEntity).Name);
            }
        }
        
        
        /// <summary>
        /// Basic operation that retrieves the single value using the provided filter with projection.
        /// </summary>
        /// <param name="filter">A filter definition that defines the query parameters.</param>
        /// <param name="projection">An expression that defines the return fields.</param>
        /// <returns>Requested object type from the projection method.</returns>
        public async Task<TSource> GetObjectByProjection<TSource>(FilterDefinition<TEntity> filter, ProjectionDefinition<TEntity, TSource> projection)
        {
            try
            {
                // Same as the expression overload above, but with a prebuilt FilterDefinition.
                // This allows filters that a lambda cannot express.
                var entity = await Collection.Find(filter).Project(projection).FirstOrDefaultAsync();
                return entity;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get by projection with filter", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get by projection with filter", typeof(TEntity).Name);
            }
        }
        
        
        /// <summary>
        /// Basic operation that retrieves the list of entities using the provided filter with projection.
        /// </summary>
        /// <param name="criteria">A filter definition that defines the query parameters.</param>
        /// <param name="projection">An expression that defines the return fields.</param>
        /// <returns>A list of objects matching the criteria.</returns>
        public async Task<List<TSource>> GetObjectsByProjection<TSource>(FilterDefinition<TEntity> criteria, ProjectionDefinition<TEntity, TSource> projection)
        {
            try
            {
                // All matches are buffered into a single list. Nothing is paged.
                var result = await Collection.Find(criteria).Project(projection).ToListAsync();
                return result;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get many by projection", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get many by projection", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Basic operation that retrieves the list of entities using the provided criteria.
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <param name="projection">An expression that defines the return fields.</param>
        /// <returns>List of entities matching the criteria.</returns>
        public async Task<List<TSource>> GetObjectsByProjection<TSource>(Expression<Func<TEntity, bool>> criteria, ProjectionDefinition<TEntity, TSource> projection)
        {
            try
            {
                var result = await Collection.Find(criteria).Project(projection).ToListAsync();
                return result;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get many by projection - with expression", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get many by projection - with expression", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Method retrieves entity count from the collection
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters</param>
        /// <returns>The number of items matching the filter</returns>
        public async Task<long> GetCountByCriteria(Expression<Func<TEntity, bool>> criteria)
        {
            try
            {
                // CountDocumentsAsync returns an exact count for the filter, not a metadata
                // estimate, so it does work proportional to the number of matches.
                return await Collection.CountDocumentsAsync(criteria);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Get count", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Get count", typeof(TEntity).Name);
            }
        }
        
        #endregion
        

        #region Update

        /// <summary>
        /// Default method for replacing an existing value. Basic implementation works with <see cref="Entity"/> Id field.
        /// </summary>
        /// <param name="entity">Updated entity value.</param>
        public virtual async Task Update(TEntity entity)
        {
            try
            {
                // Only LastUpdatedDate is refreshed. CreatedDate is written back exactly as it is
                // on the passed entity, so an entity built without it overwrites the stored
                // creation date.
                entity.LastUpdatedDate = DateTime.Now;
                // The whole document is replaced, matched by Id. If no document has that Id,
                // nothing is written and no error is raised. The previous document that
                // FindOneAndReplaceAsync returns is discarded.
                await Collection.FindOneAndReplaceAsync(e => e.Id.Equals(entity.Id), entity);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Update one", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Update one", typeof(TEntity).Name);
            }
        }
        
        
        /// <summary>
        /// Default method for replacing an existing value. Basic implementation works with <see cref="Entity"/> Id field.
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <param name="entity">Updated entity value.</param>
        public async Task ReplaceOrInsert(Expression<Func<TEntity, bool>> criteria, TEntity entity)
        {
            try
            {
                // With IsUpsert, a missing match inserts the entity. Unlike Add and Update, no
                // timestamps are set here. If several documents match, only one is replaced.
                await Collection.ReplaceOneAsync(criteria, entity, new ReplaceOptions { IsUpsert = true });
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Replace or insert", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Replace or insert", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Operation updates a given field in the data. TProperty defines the field of the class that needs to be updated.
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <param name="update">An expression that defines the updated field value.</param>
        /// <returns></returns>
        public async Task Update(Expression<Func<TEntity, bool>> criteria, UpdateDefinition<TEntity> update)
        {
            try
            {
                // UpdateOneAsync changes at most one matching document. The update definition is
                // applied as given, so LastUpdatedDate is not touched unless the caller includes
                // it.
                await Collection.UpdateOneAsync(criteria, update);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Update single fields", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Update single fields", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Operation updates a given field in the data. TProperty defines the field of the class that needs to be updated.
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <param name="update">An expression that defines the updated field value.</param>
        /// <returns></returns>
        public async Task Update(FilterDefinition<TEntity> criteria, UpdateDefinition<TEntity> update)
        {
            try
            {
                // This behaves the same as the expression overload, with a FilterDefinition. When
                // no document matches, nothing happens and no error is raised.
                await Collection.UpdateOneAsync(criteria, update);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Update single fields with filter", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Update single fields with filter", typeof(TEntity).Name);
            }
        }
        
        
        /// <summary>
        /// Basic operation that updates the single field value for the single <see cref="Entity"/> value.
        /// </summary>
        /// <param name="filter">Search criteria for single <see cref="Entity"/> value.</param>
        /// <param name="propertyDefinition">Expression definition that defines single property to update.</param>
        /// <param name="value">New value for the single property.</param>
        /// <typeparam name="TProperty">Entity nested property data type.</typeparam>
        /// <exception cref="ConnectionTimeoutException"><c>ConnectionTimeoutException</c> on network timeout.</exception>
        /// <exception cref="DatabaseException"><c>DatabaseException</c> for all other unhandled exception, containing the details.</exception>
        public virtual Task Update<TProperty>(Expression<Func<TEntity, bool>> filter, Expression<Func<TEntity, TProperty>> propertyDefinition, TProperty value)
        {
            // Builds a $set on the one member the expression points to. The other fields of the
            // document stay as they are.
            UpdateDefinition<TEntity> update = Builders<TEntity>.Update.Set(propertyDefinition, value);
            // This delegates to the expression Update overload, which supplies the exception
            // wrapping. Only the first matching document is changed.
            return Update(filter, update);
        }


        /// <summary>
        /// Operation updates a given field in the data. TProperty defines the field of the class that needs to be updated.
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <param name="update">An expression that defines the updated field value.</param>
        /// <returns></returns>
        public async Task UpdateAll(FilterDefinition<TEntity> criteria, UpdateDefinition<TEntity> update)
        {
            try
            {
                // Every matching document gets the same update. Dates are not stamped here either.
                await Collection.UpdateManyAsync(criteria, update);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Update specific fields in all", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Update specific fields in all", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Operation updates a given field in the data. TProperty defines the field of the class that needs to be updated.
        /// </summary>
        /// <param name="criteria">An expression that defines the query parameters.</param>
        /// <param name="update">An expression that defines the updated field value.</param>
        /// <returns></returns>
        public async Task UpdateAll(Expression<Func<TEntity, bool>> criteria, UpdateDefinition<TEntity> update)
        {
            try
            {
                await Collection.UpdateManyAsync(criteria, update);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Update specific fields in all - by expression", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Update specific fields in all - by expression", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Method that enables operation for saving multiple <see cref="WriteModel{TDocument}"/> entities in a bulk.
        /// </summary>
        /// <param name="entities">Enumerable list of <see cref="WriteModel{TDocument}"/> entities to be saved.</param>
        public async Task BultWrite(IEnumerable<WriteModel<TEntity>> entities)
        {
            try
            {
                // The driver runs the models in order by default. A failure stops the remaining
                // models, and the ones already applied are kept. The models are forwarded as
                // given, so no timestamps are set.
                await Collection.BulkWriteAsync(entities);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Bulk write multiple entities", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Bulk write multiple entities", typeof(TEntity).Name);
            }
        }
        
        
        /// <summary>
        /// Method removes all entity fields leaving only Id field and empty object.
        /// </summary>
        /// <param name="filter">Search filter for the entity</param>
        /// <param name="propertyDefinition">Expression which fields to unset</param>
        /// <returns></returns>
        public virtual Task RemoveValue(Expression<Func<TEntity, bool>> filter, Expression<Func<TEntity, object>> propertyDefinition)
        {
            // The update is an $unset on the single member the expression names, so only that
            // field is removed from the document. Other fields and _id are kept.
            UpdateDefinition<TEntity> update = Builders<TEntity>.Update.Unset(propertyDefinition);
            // This goes through the single-document Update, so at most one matching document loses
            // the field.
            return Update(filter, update);
        }

        #endregion


        #region Delete Operations

        /// <summary>
        /// Basic operation that deletes single <see cref="Entity"/> by <see cref="Entity"/> criteria.
        /// </summary>
        /// <param name="criteria">Expression criteria by which to select <see cref="Entity"/>.</param>
        public async Task DeleteOneByCriteria(Expression<Func<TEntity, bool>> criteria)
        {
            try
            {
                // Only the first matching document is deleted. No match is not treated as an
                // error, and the caller cannot tell whether anything was removed.
                await Collection.DeleteOneAsync(criteria);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Delete one", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Delete one", typeof(TEntity).Name);
            }
        }
        
        
        /// <summary>
        /// Basic operation that deletes all entities by criteria.
        /// </summary>
        /// <param name="criteria">Entity query criteria by which to select entities to delete.</param>
        /// <returns>True or false depending if any records were deleted.</returns>
        public async Task<bool> DeleteAllByCriteria(Expression<Func<TEntity, bool>> criteria)
        {
            try
            {
                var result = await Collection.DeleteManyAsync(criteria);
                // DeletedCount tells "nothing matched" apart from success. False is also returned
                // when the filter matched no documents at all.
                return result.DeletedCount > 0;
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionTimeoutException("Database Connection timedout", ex, "Delete many", typeof(TEntity).Name);
            }
            catch (Exception ex)
            {
                throw new DatabaseException("Unhandled exception", ex, "Delete many", typeof(TEntity).Name);
            }
        }


        /// <summary>
        /// Basic operation that deletes single <see cref="Entity"/> by <see cref="Entity"/> Id field.
        /// </summary>
        /// <param name="id">Unique id value of the entity to be deleted.</param>
        public async Task DeleteById(string id)
        {
            // Await is used without a try here because DeleteOneByCriteria already wraps failures
            // into the database exceptions.
            await DeleteOneByCriteria((e) => e.Id.Equals(id));
        }
        #endregion
    }
}
