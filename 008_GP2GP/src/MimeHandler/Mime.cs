/*
 * Wraps a MIME message as a tree of MimeEntity objects that can be written to MIME text and parsed
 * back through MimeKit. ToStringData converts the tree with ToMimeKit, recursing through multipart
 * children, and writes it with CRLF line endings; Parse loads MimeKit entities from bytes and
 * rebuilds the tree with FromMimeKit. Only the headers the entity models survive the round trip:
 * media type, base64 transfer encoding, attachment disposition with file name, and Content-ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace MimeHandler
{
    /// <summary>
    /// The part's MIME layer: a message of nested entities, written and parsed by MimeKit.
    /// </summary>
    public class Mime
    {
        public MimeEntity MainEntity { get; private set; } = new MimeEntity();

        /// <summary>Every entity of the message whose disposition is attachment.</summary>
        public MimeEntity[] Attachments
        {
            // Walks the whole tree through AllEntities, the root included; an entity whose
            // disposition is null is not counted as an attachment.
            get { return MainEntity.AllEntities().Where(e => e.ContentDisposition == ContentDisposition_enum.Attachment).ToArray(); }
        }

        /// <summary>The whole message as MIME text, lines ending in CRLF.</summary>
        public string ToStringData()
        {
            using (var stream = new MemoryStream())
            {
                // The default options are cloned so switching to CRLF here does not change
                // FormatOptions.Default for other MimeKit users.
                var options = FormatOptions.Default.Clone();
                options.NewLineFormat = NewLineFormat.Dos;
                MainEntity.ToMimeKit().WriteTo(options, stream);
                // The written bytes are read back as UTF-8, which is also the charset ToMimeKit
                // puts on text parts.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static Mime Parse(byte[] data)
        {
            using (var stream = new MemoryStream(data))
                return new Mime { MainEntity = MimeEntity.FromMimeKit(MimeKit.MimeEntity.Load(stream)) };
        }
    }

    public class MimeEntity
    {
        // The MIME type of each MediaType_enum member, by its value.
        private static readonly string[] mediaTypes = { "multipart/mixed", "application/x-gzip", "text/xml", "multipart/mixed", "text/xml" };

        public MediaType_enum ContentType { get; set; }
        public ContentTransferEncoding_enum? ContentTransferEncoding { get; set; }
        public ContentDisposition_enum? ContentDisposition { get; set; }
        public string ContentDisposition_FileName { get; set; }
        public string ContentID { get; set; }
        public byte[] Data { get; set; }
        public MimeEntityCollection ChildEntities { get; } = new MimeEntityCollection();

        /// <summary>The data as UTF-8 text.</summary>
        public string DataText
        {
            get { return Data == null ? null : Encoding.UTF8.GetString(Data); }
            set { Data = value == null ? null : Encoding.UTF8.GetBytes(value); }
        }

        internal IEnumerable<MimeEntity> AllEntities()
        {
            // Pre-order: the entity itself first, then each child's subtree in collection order,
            // so the root is always element 0.
            return new[] { this }.Concat(ChildEntities.SelectMany(c => c.AllEntities()));
        }

        internal MimeKit.MimeEntity ToMimeKit()
        {
            // The enum value indexes mediaTypes, so Multipart_Mixed and multipart_mixed both
            // become multipart/mixed, and Text_XML and text_xml both become text/xml.
            var type = MimeKit.ContentType.Parse(mediaTypes[(int)ContentType]);
            MimeKit.MimeEntity entity;
            if (type.IsMimeType("multipart", "*"))
            {
                // The multipart takes the subtype, here mixed; children are converted recursively
                // and Data is not used for a multipart entity.
                var multipart = new Multipart(type.MediaSubtype);
                foreach (MimeEntity child in ChildEntities)
                    multipart.Add(child.ToMimeKit());
                entity = multipart;
            }
            else
            {
                // Text parts are labelled utf-8 to match DataText, which encodes and decodes with
                // UTF-8.
                if (type.MediaType == "text")
                    type.Charset = "utf-8";
                // Null Data becomes an empty body rather than an error.
                var part = new MimePart(type) { Content = new MimeContent(new MemoryStream(Data ?? new byte[0])) };
                // Only Base64 is set explicitly; otherwise the part keeps MimeKit's default
                // encoding.
                if (ContentTransferEncoding == ContentTransferEncoding_enum.Base64)
                    part.ContentTransferEncoding = ContentEncoding.Base64;
                entity = part;
            }
            if (ContentDisposition == ContentDisposition_enum.Attachment)
                entity.ContentDisposition = new MimeKit.ContentDisposition(MimeKit.ContentDisposition.Attachment) { FileName = ContentDisposition_FileName };
            // Content-ID is written inside angle brackets and FromMimeKit strips them again, so an
            // ID abc is written as <abc> and read back as abc.
            if (ContentID != null)
                entity.Headers[HeaderId.ContentId] = "<" + ContentID + ">";
            return entity;
        }

        internal static MimeEntity FromMimeKit(MimeKit.MimeEntity source)
        {
            var entity = new MimeEntity { ContentID = source.Headers[HeaderId.ContentId]?.Trim().Trim('<', '>') };
            // IndexOf returns the first match, so multipart/mixed parses to Multipart_Mixed (0)
            // and text/xml to Text_XML (2); the lowercase members never come out of parsing. A
            // MIME type not in the table leaves ContentType at its default, Multipart_Mixed.
            int type = Array.IndexOf(mediaTypes, source.ContentType.MimeType.ToLowerInvariant());
            if (type >= 0)
                entity.ContentType = (MediaType_enum)type;
            // The file name is taken only for attachments, matching what ToMimeKit writes.
            if (source.ContentDisposition != null && source.ContentDisposition.IsAttachment)
            {
                entity.ContentDisposition = ContentDisposition_enum.Attachment;
                entity.ContentDisposition_FileName = source.ContentDisposition.FileName;
            }
            if (source is Multipart multipart)
            {
                foreach (var child in multipart)
                    entity.ChildEntities.Add(FromMimeKit(child));
            }
            else if (source is MimePart part)
            {
                // The data is stored decoded, so this flag only records how the part was encoded.
                if (part.ContentTransferEncoding == ContentEncoding.Base64)
                    entity.ContentTransferEncoding = ContentTransferEncoding_enum.Base64;
                using (var data = new MemoryStream())
                {
                    // A part with no content yields an empty array, not null.
                    part.Content?.DecodeTo(data);
                    entity.Data = data.ToArray();
                }
            }
            return entity;
        }
    }

    public class MimeEntityCollection : Collection<MimeEntity>
    {
        /// <summary>Adds a new empty entity and returns it.</summary>
        public MimeEntity Add()
        {
            var entity = new MimeEntity();
            Add(entity);
            return entity;
        }
    }

    /// <summary>
    /// Media types. The member names are written into documents and parsed back, so both spellings stay.
    /// </summary>
    public enum MediaType_enum
    {
        /// <summary>
        /// Member order fixes the index into mediaTypes, so inserting or reordering members changes
        /// the MIME type written for an entity.
        /// </summary>
        Multipart_Mixed,
        Application_XGZip,
        Text_XML,
        multipart_mixed,
        text_xml
    }

    public enum ContentTransferEncoding_enum
    {
        Base64
    }

    public enum ContentDisposition_enum
    {
        Attachment
    }
}
