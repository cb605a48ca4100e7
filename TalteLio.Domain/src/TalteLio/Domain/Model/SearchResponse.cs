/*
 * Mutable data holder with settable id, name and type for an item, plus its context's id and name.
 */
using System;
namespace TalteLio.Domain.Model
{
    public class SearchResponse
    {
        public SearchResponse()
        {
        }

    public Guid ContextId { get; set; }

    public string ContextName { get; set; }

    public string Type { get; set; }

    public Guid Id { get; set; }

    public string Name { get; set; }
    }
}
