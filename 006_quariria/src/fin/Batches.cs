/*
 * Loads open batch transactions with their debt items into a flat list, one record per debt item,
 * and then groups those records by batch id for lookup. The batch's own details are repeated on
 * each of its items' records. Each record also carries the transaction the item is batched
 * against, plus that transaction's master and master name.
 */
using quariria.model;
using quariria.setup;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Remoting.Services;

namespace quariria.fin
{
    public class BatchDictionary
    {
        /// <summary>
        /// Filled only by the constructor. Batches and Lookup both expose the same records.
        /// </summary>
        private List<BatchDictionaryRecord> _batches;
        public Lookup<int, BatchDictionaryRecord> _lookup;

        public List<BatchDictionaryRecord> Batches { get { return _batches; } }
        public Lookup<int, BatchDictionaryRecord> Lookup { get { return _lookup; } }

        public BatchDictionary()
        {
            _batches = new List<BatchDictionaryRecord>();

            // Only transactions of type 'B' with status 0 are read. The inner joins drop any debt
            // item whose batched transaction or master row is missing. The master name is the name
            // column for type 'O' masters, and "surname, firstnames" for all others, with a null
            // part read as empty.
            lanvevel.DatabaseExtensions.with(@"
                select 
                    u_transact.[transactid],
                    u_transact.[number],
                    u_transact.[date],
                    u_transact.[created],
                    u_debtitem.[debtitemid],
                    u_debtitem.[code],
                    u_debtitem.[resub],
                    u_debtitem.[fk_batched_transactid],
					tm.[fk_master_masterid],
                    u_transact.[hicolrefno] 
					,case when m.[type] = 'O' then m.[name] else isnull(m.[surname],'') + ', ' + ISNULL(m.[firstnames],'') end [mastername]
                from 
                        dbo.u_transact 
                    join 
                        dbo.u_debtitem on (u_debtitem.[fk_transact_transactid] = u_transact.[transactid]) 
					join dbo.u_transact tm on (tm.[transactid] = u_debtitem.[fk_batched_transactid])
				    join dbo.[u_master] m ON (m.[MASTERID] = tm.[FK_MASTER_MASTERID])
                where
                        (u_transact.[type] = 'B')
                    and
                        (u_transact.[status] = 0)
            ", "", r =>
            {
                BatchDictionaryRecord rec = new BatchDictionaryRecord
                {
                    BatchId = lanvevel.DatabaseExtensions.to<int>("transactid", r),
                    Number = lanvevel.DatabaseExtensions.to<string>("number", r),
                    BatchDate = lanvevel.DatabaseExtensions.to<DateTime?>("date", r) ?? lanvevel.DatabaseExtensions.to<DateTime>("created", r),
                    HicRefNo = lanvevel.DatabaseExtensions.to<string>("hicolrefno", r),
                    DebtItemId = lanvevel.DatabaseExtensions.to<int>("debtitemid", r),
                    Code = lanvevel.DatabaseExtensions.to<string>("code", r),
                    Resubmitted = lanvevel.DatabaseExtensions.to<decimal>("resub", r),
                    BatchedTransactId = lanvevel.DatabaseExtensions.to<int>("fk_batched_transactid", r),
                    BatchedMasterId = lanvevel.DatabaseExtensions.to<int>("fk_master_masterid", r),
                    BatchedMasterName = lanvevel.DatabaseExtensions.AsString("mastername", r),
                };
                _batches.Add(rec);
            });

            // Built after the query, so it reflects the list as loaded. A batch with three debt
            // items gives three records under one BatchId key. The cast relies on
            // Enumerable.ToLookup returning the concrete Lookup type.
            _lookup = (Lookup<int, BatchDictionaryRecord>)_batches.ToLookup(b => b.BatchId);
        }
    }

    public class BatchDictionaryRecord
    {
        public int BatchId = 0;
        public string Number = "";
        public DateTime BatchDate;
        public int DebtItemId = 0;
        public string Code = "";
        public decimal Resubmitted = 0;
        public int BatchedTransactId = 0;
        public int BatchedMasterId = 0;
        /// <summary>
        /// The loader in this document leaves Status, Balance and Transmitted at these defaults.
        /// </summary>
        public string Status = "";
        public decimal Balance = 0;
        public bool Transmitted = false;
        public string BatchedMasterName = "";

        public string HicRefNo = "";


    }
}
