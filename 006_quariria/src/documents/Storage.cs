/*
 * Saves, loads and updates gzip-compressed document content in a chain of numbered store databases
 * named bpsdocuments plus a number. Bookkeeping lives in bpspatients and in dbo.document, which is
 * reached through DatabaseExtensions.with. SaveDocument prepares bpspatients, takes the current
 * store number from dbo.documentstore and rolls over to a fresh store past 8000 MB. It then writes
 * a document row, a documentpages row and the content row, each keyed by the identity the step
 * before returned. LoadDocument walks that chain back. UpdateDocument rewrites in place below 9000
 * MB and otherwise moves the content to the current store.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace quariria.documents
{
    public static class Storage
    {
        /// <summary>
        /// Bytes in one mebibyte, 1,048,576. The rollover limit 8 * 1000 * MB is therefore
        /// 8,388,608,000 bytes, and the update limit 9 * 1000 * MB is 9,437,184,000.
        /// </summary>
        private const long MB = 1024 * 1024;

        /// <summary>
        /// Converts a size string such as "12.50 MB" to bytes: 12.5 * 1024 * 1024 = 13107200. Only
        /// the units gb, mb and kb are recognised, and any other unit gives 0. The decimal
        /// separator is always a dot, whatever the current culture.
        /// </summary>
        private static long DatabaseSizeStringInBytes(string size)
        {
            long bytes = 0;

            // The text is lowered before each test, so "MB" and "mb" both match. The unit is
            // stripped and the remaining number is parsed, so "512 KB" gives 512 * 1024 = 524288,
            // and the decimal product is truncated to a whole long.
            if (size.ToLower().Contains("gb"))
                bytes = (long)(Decimal.Parse(size.ToLower().Replace("gb", "").Trim(), CultureInfo.InvariantCulture) * 1024 * 1024 * 1024);
            else if (size.ToLower().Contains("mb"))
                bytes = (long)(Decimal.Parse(size.ToLower().Replace("mb", "").Trim(), CultureInfo.InvariantCulture) * 1024 * 1024);
            else if (size.ToLower().Contains("kb"))
                bytes = (long)(Decimal.Parse(size.ToLower().Replace("kb", "").Trim(), CultureInfo.InvariantCulture) * 1024);

            return bytes;
        }

        /// <summary>
        /// Returns the space store number stored actually uses. sp_spaceused reports strings such
        /// as "100.00 MB" for the whole database and "20.00 MB" unallocated, which gives 80 * MB =
        /// 83886080 bytes.
        /// </summary>
        private static long DatabaseSize(int stored)
        {
            var databaseSize = "";
            var databaseUnallocated = "";

            using (var con = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString("bpsdocuments" + stored)))
            {
                using (var cmd = new SqlCommand("sp_spaceused", con))
                {
                    con.Open();

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only the first result set is read, and if it had several rows the last
                        // one would win. With no row both strings stay empty and parse to 0,
                        // giving a size of 0.
                        while (reader.Read())
                        {
                            databaseSize = (string)reader["database_size"];
                            databaseUnallocated = (string)reader["unallocated space"];
                        }
                    }
                }
            }

            return DatabaseSizeStringInBytes(databaseSize) - DatabaseSizeStringInBytes(databaseUnallocated);
        }

        private static bool DatabaseExists(int stored)
        {
            // Builds the same database name that every store connection string in this class uses,
            // so the check matches the database that is later opened.
            var database = "bpsdocuments" + stored;

            return lanvevel.DatabaseConnector.DatabaseExists(database);
        }

        /// <summary>
        /// Creates store database number stored and its single documents table. Because recordid is
        /// an identity, positional inserts supply values starting at documentpageid.
        /// </summary>
        private static void CreateDatabase(int stored)
        {
            var database = "bpsdocuments" + stored;

            lanvevel.DatabaseConnector.CreateDatabase(database);

            using (var con = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString(database)))
            {
                using (var cmd = new SqlCommand(@"
                    create table dbo.documents
                    ( 
                        [recordid] int identity(1,1) not null, 
                        [documentpageid] int not null, 
                        [doctype] char(4) not null, 
                        [location] int not null, 
                        [filename] varchar(1024) null, 
                        [compression] int not null, 
                        [content] image null, 
                        [created] datetime not null, 
                        [createdby] int not null, 
                        [updated] datetime null, 
                        [updatedby] int null, 
                        primary key clustered  
                        ( 
                            [recordid] asc 
                        ) 
                        with 
                        ( 
                            pad_index = off, statistics_norecompute = off, ignore_dup_key = off, allow_row_locks = on, allow_page_locks = on 
                        ) 
                    ) 
                ", con))
                {
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Prepares bpspatients on every save. Each statement is guarded by an information_schema
        /// test, so running it again leaves existing tables and columns alone.
        /// </summary>
        private static void CheckELLERAPatients()
        {
            if (!lanvevel.DatabaseConnector.DatabaseExists("bpspatients"))
                lanvevel.DatabaseConnector.CreateDatabase("bpspatients");

            using (var con = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString("bpspatients")))
            {
                con.Open();

                // documentstore tracks store numbers: each inserted row takes the next
                // currentstore identity, and the highest one is the store that new content goes
                // to.
                using (var cmd = new SqlCommand(@"
                    if not exists (select * from information_schema.columns where table_name = 'documentstore')
                    create table dbo.documentstore
                    (
	                    [currentstore] [int] identity(1,1) not null,
	                    [field2] [int] not null default (0),
                        primary key clustered 
                        (
	                        [currentstore] asc
                        )
                        with
                        (
                            pad_index = off, statistics_norecompute = off, ignore_dup_key = off, allow_row_locks = on, allow_page_locks = on
                        )
                    )
                ", con))
                {
                    cmd.ExecuteNonQuery();
                }

                using (var cmd = new SqlCommand(@"
                    if not exists (select * from information_schema.columns where table_name = 'documentpages')
                    create table dbo.documentpages
                    (
                        [documentpageid] [int] identity(1, 1) not null,
                        [documentid] [int] not null,
                        [pagenumber] [int] not null,
                        [pagesettings] [char](50) null,
                        [created] [datetime] not null,
                        [createdby] [int] not null,
                        [updated] [datetime] null,
                        [updatedby] [int] null,
                        primary key clustered
                        (
                            [documentpageid] asc
                        )
                        with
                        (
                            pad_index = off, statistics_norecompute = off, ignore_dup_key = off, allow_row_locks = on, allow_page_locks = on
                        )
                    )
                ", con))
                {
                    cmd.ExecuteNonQuery();
                }

                // The vipdocumentid guard makes this pair run only once. documentid becomes
                // nullable because SaveDocument inserts null there, while vipdocumentid is the
                // column GetDocumentPageId searches on.
                using (var cmd = new SqlCommand(@"
                    if not exists (select * from information_schema.columns where table_name = 'documentpages' and column_name ='vipdocumentid')
                    begin
                        alter table dbo.documentpages alter column [documentid] int null
                        alter table dbo.documentpages add [vipdocumentid] int null
                    end
                ", con))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Advances to the next store number. The identity fills currentstore, so the single value
        /// '1' lands in field2, and GetCurrentStored then reads the new maximum.
        /// </summary>
        private static void IncreaseCurrentStored()
        {
            using (var con = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString("bpspatients")))
            {
                using (var cmd = new SqlCommand(@"
                    insert into dbo.documentstore values ('1')
                ", con))
                {
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static int GetCurrentStored()
        {
            // This 1 is returned only if the reader yields no row. max over a table always
            // produces one row, and its value, which is null on an empty table, is converted by
            // DatabaseExtensions.to.
            int stored = 1;

            using (var con = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString("bpspatients")))
            {
                using (var cmd = new SqlCommand(@"
                    select max([currentstore]) as [currentstore] from dbo.documentstore
                ", con))
                {
                    con.Open();

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            stored = lanvevel.DatabaseExtensions.to<int>("currentstore", reader);
                    }
                }
            }

            return stored;
        }

        /// <summary>
        /// Writes one content row into store number stored, keyed by documentPageId. The positional
        /// values set location 0, an empty filename and compression 1, so callers must pass content
        /// already run through Compress. LoadDocument decompresses any non-null content whose flag
        /// is above 0.
        /// </summary>
        private static void ELLERADocumentsInsert(int stored, int documentPageId, string docType, byte[] content, int userId)
        {
            using (var con = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString("bpsdocuments" + stored)))
            {
                using (var cmd = new SqlCommand(@"
                        insert into dbo.documents
                        values (@documentpageid, @doctype, 0, '', 1, @content, getdate(), @userid, getdate(), @userid)
                    ", con))
                {
                    con.Open();
                    // Large content can take a while to send, so the timeout is raised to 120
                    // seconds.
                    cmd.CommandTimeout = 120;

                    cmd.Parameters.Add("@documentpageid", System.Data.SqlDbType.Int).Value = documentPageId;
                    cmd.Parameters.Add("@doctype", System.Data.SqlDbType.VarChar).Value = docType;

                    // Null content is stored as SQL NULL; otherwise the parameter size is set to
                    // the exact byte count.
                    if (content == null)
                        cmd.Parameters.Add("@content", System.Data.SqlDbType.VarBinary).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@content", System.Data.SqlDbType.VarBinary, content.Length).Value = content;

                    cmd.Parameters.Add("@userid", System.Data.SqlDbType.Int).Value = userId;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Stores content and returns the new dbo.document id, which LoadDocument and
        /// UpdateDocument take as their key. docType is written to the store row as given.
        /// </summary>
        public static int SaveDocument(byte[] content, string docType)
        {
            // Runs first so that dbo.documentstore exists before GetCurrentStored queries it.
            CheckELLERAPatients();

            var stored = GetCurrentStored();

            if (DatabaseExists(stored))
            {
                // Rollover example: if the current store uses 8,400,000,000 bytes, which is above
                // the 8,388,608,000 limit, a new store number is inserted and read back, and its
                // database is created before any write.
                if (DatabaseSize(stored) > 8 * 1000 * MB)
                {
                    IncreaseCurrentStored();

                    stored = GetCurrentStored();

                    CreateDatabase(stored);
                }
            }
            else
                CreateDatabase(stored);

            // Null content skips compression and is stored as NULL. LoadDocument then returns
            // null, because it only decompresses non-null content.
            if (content != null)
                content = Compress(content);

            var userId = quariria.viewinterfaces.Statics.UDFProperty.UserId();
            int documentId = 0;

            // Adds the dbo.document row that records the store number. scope_identity returns the
            // new documentid, which the callback reads from column 0.
            lanvevel.DatabaseExtensions.with(@"
                insert into dbo.document
                values (@stored, getdate(), @userid, getdate(), @userid);
                select scope_identity()
            ", "@stored int, @userid int", reader =>
            {
                documentId = Convert.ToInt32(reader.GetValue(0));
            }, stored, userId);

            var documentPageId = 0;

            // The page row must come after the document row, because it stores documentId. It must
            // also come before the content row, which is keyed by the page id this insert returns.
            using (var con = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString("bpspatients")))
            {
                // The first positional value is the null documentid. The new documentid goes into
                // the trailing vipdocumentid column, which CheckELLERAPatients adds last.
                using (var cmd = new SqlCommand(@"
                    insert into dbo.documentpages
                    values (null, 1, '', getdate(), @userid, getdate(), @userid, @documentid);
                    select scope_identity()
                ", con))
                {
                    con.Open();

                    cmd.Parameters.Add("@documentid", System.Data.SqlDbType.Int).Value = documentId;
                    cmd.Parameters.Add("@userid", System.Data.SqlDbType.Int).Value = userId;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // scope_identity yields the new documentpageid; if no row came back,
                            // documentPageId would stay 0.
                            documentPageId = Convert.ToInt32(reader.GetValue(0));
                        }
                    }
                }

            }

            // The content row goes into the same store number that the document row recorded.
            ELLERADocumentsInsert(stored, documentPageId, docType, content, userId);

            // Callers get the document id, not the page id.
            return documentId;
        }

        /// <summary>
        /// Finds the page linked to a document through vipdocumentid. With several matching rows
        /// the last one read wins, and with none the result is 0.
        /// </summary>
        private static int GetDocumentPageId(int documentId)
        {
            var documentPageId = 0;

            using (var con = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString("bpspatients")))
            {
                using (var cmd = new SqlCommand(@"
                    select [documentpageid] from dbo.documentpages where [vipdocumentid] = @documentid
                ", con))
                {
                    con.Open();

                    cmd.Parameters.Add("@documentid", System.Data.SqlDbType.Int).Value = documentId;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            documentPageId = lanvevel.DatabaseExtensions.to<int>("documentpageid", reader);
                        }
                    }
                }
            }

            return documentPageId;
        }

        /// <summary>
        /// Reverses SaveDocument. It reads the store number from dbo.document and the page id from
        /// documentpages, then the content and compression flag from that store.
        /// </summary>
        public static byte[] LoadDocument(int documentId)
        {
            var stored = 0;

            lanvevel.DatabaseExtensions.with(@"
                select [stored] from dbo.document where [documentid] = @documentid
            ", "@documentid int", reader =>
            {
                // stored stays 0 when no dbo.document row matches.
                stored = lanvevel.DatabaseExtensions.to<int>("stored", reader);
            }, documentId);

            var documentPageId = GetDocumentPageId(documentId);


            byte[] content = null;
            var compression = false;

            using (var con = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString("bpsdocuments" + stored)))
            {
                using (var cmd = new SqlCommand("select [content], [compression] from documents where documentpageid = @documentpageid", con))
                {
                    con.Open();

                    cmd.CommandTimeout = 120;

                    cmd.Parameters.Add("@documentpageid", System.Data.SqlDbType.Int).Value = documentPageId;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The as cast leaves content null when the column holds NULL, so such
                            // a row loads as null.
                            content = reader["content"] as byte[];
                            // Any compression value above 0 marks the bytes as gzip data;
                            // ELLERADocumentsInsert always writes 1.
                            compression = (int)reader["compression"] > 0;
                        }
                    }
                }
            }

            if (compression && content != null)
                content = Decompress(content);

            return content;
        }

        /// <summary>
        /// Replaces the content of an existing document. content must not be null, because Compress
        /// reads its length before anything else runs.
        /// </summary>
        public static void UpdateDocument(int documentId, byte[] content, string docType)
        {
            content = Compress(content);

            int userId = quariria.viewinterfaces.Statics.UDFProperty.UserId();
            var stored = 0;

            lanvevel.DatabaseExtensions.with(@"
                select [stored] from dbo.document where [documentid] = @documentid
            ", "@documentid int", reader =>
            {
                stored = lanvevel.DatabaseExtensions.to<int>("stored", reader);
            }, documentId);

            var documentPageId = GetDocumentPageId(documentId);


            // Below 9000 MB the old store is rewritten in place. This limit is 1000 MB above the
            // save rollover limit, so a store that no longer takes new documents still accepts
            // updates until it grows past it.
            if (DatabaseSize(stored) < 9 * 1000 * MB)
            {
                using (var con = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString("bpsdocuments" + stored)))
                {
                    using (var cmd = new SqlCommand(@"
                            update dbo.documents
                            set [doctype] = @doctype, [content] = @content, [updated] = getdate(), [updatedby] = @userid
                            where [documentpageid] = @documentpageid
                        ", con))
                    {
                        con.Open();
                        cmd.CommandTimeout = 120;

                        cmd.Parameters.Add("@documentpageid", System.Data.SqlDbType.Int).Value = documentPageId;
                        cmd.Parameters.Add("@doctype", System.Data.SqlDbType.VarChar).Value = docType;
                        cmd.Parameters.Add("@content", System.Data.SqlDbType.VarBinary, content.Length).Value = content;
                        cmd.Parameters.Add("@userid", System.Data.SqlDbType.Int).Value = userId;

                        cmd.ExecuteNonQuery();
                    }
                }

                // Only the updated time changes on dbo.document, since the store number stays the
                // same.
                lanvevel.DatabaseExtensions.with(@"
                    update dbo.document set [updated] = getdate() where [documentid] = @documentid
                ", "@documentid int", documentId);
            }
            else
            {
                // Otherwise the content moves to the current store, chosen by the same rollover
                // rule as SaveDocument. If that is this same store, its size is at least 9000 MB
                // and so above 8000 MB, which makes a new store get created instead.
                var newStored = GetCurrentStored();

                if (DatabaseExists(newStored))
                {
                    if (DatabaseSize(newStored) > 8 * 1000 * MB)
                    {
                        IncreaseCurrentStored();

                        newStored = GetCurrentStored();

                        CreateDatabase(newStored);
                    }
                }
                else
                    CreateDatabase(newStored);

                // The new row reuses documentPageId, so GetDocumentPageId still finds the page and
                // only the store number in dbo.document has to change.
                ELLERADocumentsInsert(newStored, documentPageId, docType, content, userId);

                // dbo.document is pointed at the new store only after the row has been written
                // there, so it does not point at a store that lacks the row.
                lanvevel.DatabaseExtensions.with(@"
                    update dbo.document set [stored] = @newstored, [updated] = getdate() where [documentid] = @documentid
                ", "@newstored int, @documentid int", newStored, documentId);

                // The old row is kept but emptied: doctype becomes empty and content NULL, so the
                // old store no longer holds the bytes.
                using (var con = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString("bpsdocuments" + stored)))
                {
                    using (var cmd = new SqlCommand(@"
                            update dbo.documents
                            set [doctype] = '', [content] = null, updated = getdate(), updatedby = @userid
                            where [documentpageid] = @documentpageid
                        ", con))
                    {
                        con.Open();

                        cmd.Parameters.Add("@documentpageid", System.Data.SqlDbType.Int).Value = documentPageId;
                        cmd.Parameters.Add("@userid", System.Data.SqlDbType.Int).Value = userId;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// The content gzip-compressed, as the stores hold it.
        /// </summary>
        internal static byte[] Compress(byte[] content)
        {
            // Closing the GZipStream before ToArray writes the final compressed block and the gzip
            // footer; reading the memory stream earlier would give incomplete data. ToArray still
            // works on the closed MemoryStream.
            using (var ms = new MemoryStream())
            {
                using (var zip = new GZipStream(ms, CompressionLevel.Optimal))
                {
                    zip.Write(content, 0, content.Length);
                    zip.Close();

                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Inflates bytes written by Compress; CopyTo reads the gzip stream to its end into a
        /// growing memory stream.
        /// </summary>
        internal static byte[] Decompress(byte[] content)
        {
            using (var ms = new MemoryStream(content))
            {
                using (var zip = new GZipStream(ms, CompressionMode.Decompress))
                {
                    using (var outStream = new MemoryStream())
                    {
                        zip.CopyTo(outStream);

                        return outStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Reads a whole file into memory, sized by the length FileInfo reports.
        /// </summary>
        public static byte[] FileToByteArray(string filename)
        {
            FileInfo fi = new FileInfo(filename);

            byte[] fileByteArray;

            FileStream fileStream = null;

            try
            {
                fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);

                BinaryReader binaryReader = new BinaryReader(fileStream);
                try
                {
                    // ReadBytes returns fewer bytes than requested if the file ends early, so the
                    // array holds only what was actually read.
                    fileByteArray = binaryReader.ReadBytes((int)fi.Length);
                }
                finally
                {
                    // Closing the reader also closes the file stream, so fileStream is cleared to
                    // keep the outer finally from closing it a second time.
                    binaryReader.Close();

                    fileStream = null;
                }
            }
            finally
            {
                // fileStream is still set here only when the BinaryReader could not be created, so
                // the file still gets closed.
                if (fileStream != null)
                    fileStream.Close();
            }

            return fileByteArray;
        }
    }
}
