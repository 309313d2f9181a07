/*
 * Turns an unparsed message string into text using a DataRow and optional master and booking ids.
 */
using System.Data;

namespace quariria.viewinterfaces
{
           public interface ISMSMessageParser
                {
                    string ParseMessage(string unparsed, DataRow reportRow, int? masterId, int? bookingId);
                }
}
