/*
 * An access reason item that uses only the members it inherits from DataItem.
 */
using lanvevel;
using System.Data.SqlClient;

namespace quariria.med
{
    public class ConfidentialAccessReason : quariria.model.DataItem
    {
    }
}
