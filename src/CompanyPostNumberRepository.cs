/*
 * Stores the post numbers assigned to each company and adds or updates them in one batch. Add
 * finds which incoming post numbers the company already has. It turns each incoming item into
 * either a replace of the stored document or an insert, and sends them all in one bulk write.
 * Lookups by company return results sorted by post number.
 */
using MongoDB.Driver;
using Valsadex.Data.API;
using Valsadex.Data.Mongo.Configuration;
using Valsadex.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Valsadex.Data.Mongo
{
    public class CompanyPostNumberRepository : GenericRepository<CompanyPostNumber>, ICompanyPostNumberRepository
    {
        public CompanyPostNumberRepository(IMongoDBContext dbContext) : base(dbContext)
        {

        }

        public Task<long> CountByCompanyId(string companyId)
        {
            return GetCountByCriteria(c => c.CompanyId.Equals(companyId));
        }

        public Task<List<CompanyPostNumber>> GetAllByCompanyId(string companyId)
        {
            var sort = Builders<CompanyPostNumber>.Sort.Ascending(p => p.Postnummer);
            return GetAll(c => c.CompanyId.Equals(companyId), sort);
        }

        public async Task Add(string companyId, List<CompanyPostNumber> companyPostNumbers)
        {
            try
            {
                var updates = new List<WriteModel<CompanyPostNumber>>();

                // Only the post number strings are needed to find which ones this company already
                // has stored.
                var newPostalNumbers = companyPostNumbers.Select(p => p.Postnummer);
                var existingPostNumbers = await GetByPostNumbers(newPostalNumbers, companyId);

                foreach (var companyPostNumber in companyPostNumbers)
                {
                    // Every item is stamped with the target company, overwriting any CompanyId it
                    // came with, so inserts always land under companyId.
                    companyPostNumber.CompanyId = companyId;

                    // Matching on post number alone is enough because the lookup already limited
                    // candidates to this company; an item with no match becomes an insert.
                    var existingPostNumber = existingPostNumbers.FirstOrDefault(p => p.Postnummer.Equals(companyPostNumber.Postnummer));

                    var update = GetCreatedWriteModel(companyPostNumber, existingPostNumber);

                    updates.Add(update);
                }

                // Nothing is written before this call, so a failure during the lookup leaves the
                // collection unchanged.
                await BultWrite(updates);
            }
            catch(Exception ex)
            {
                // Any failure, whether from the lookup or the bulk write, is rethrown as a
                // DatabaseException that carries the original exception and the entity type name.
                throw new Common.Exceptions.Database.DatabaseException(
                    "Unhandled exception",
                    ex,
                    "Add/ update company post numbers - bulk write",
                    typeof(CompanyPostNumber).Name
                    );
            }
        }

        private Task<List<CompanyPostNumber>> GetByPostNumbers(IEnumerable<string> postNumbers, string companyId)
        {
            return GetAll(p => p.CompanyId.Equals(companyId) && postNumbers.Contains(p.Postnummer));
        }

        /// <summary>
        /// A replace is keyed on the stored document's Id and carries that stored object after the
        /// incoming fields are copied onto it, so its Id and CreatedDate survive. Example: stored
        /// 0150 with Id X, incoming 0150 with a new Kategori, gives a replace of Id X holding the
        /// new Kategori.
        /// </summary>
        private WriteModel<CompanyPostNumber> GetCreatedWriteModel(CompanyPostNumber companyPostNumber, CompanyPostNumber existingPostNumber)
        {
            WriteModel<CompanyPostNumber> writeModel;

            if (existingPostNumber != null)
            {
                var filter = Builders<CompanyPostNumber>.Filter.Eq(p => p.Id, existingPostNumber.Id);

                writeModel = new ReplaceOneModel<CompanyPostNumber>(filter, existingPostNumber);
            }
            else
            {
                // For an insert, the copies below land in the inserted object itself, so it gets
                // its LastUpdatedDate too.
                existingPostNumber = companyPostNumber;

                companyPostNumber.CreatedDate = DateTime.Now;
                writeModel = new InsertOneModel<CompanyPostNumber>(companyPostNumber);
            }

            existingPostNumber.Kategori = companyPostNumber.Kategori;
            existingPostNumber.KommuneNavn = companyPostNumber.KommuneNavn;
            existingPostNumber.KommuneNummer = companyPostNumber.KommuneNummer;
            existingPostNumber.Postnummer = companyPostNumber.Postnummer;
            existingPostNumber.LastUpdatedDate = DateTime.Now;

            return writeModel;

        }

        /// <summary>
        /// Searches across all companies, so one post number can return records belonging to
        /// several companies.
        /// </summary>
        public Task<List<CompanyPostNumber>> GetAllByCompanyPostNumber(string postNumber)
        {
            return GetAll(c => c.Postnummer.Equals(postNumber));
        }
    }
}
