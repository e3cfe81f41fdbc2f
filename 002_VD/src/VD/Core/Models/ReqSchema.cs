namespace VD.Core.Models
{
    /// <summary>
    /// The body of a GraphQL request: {"query": ...}.
    /// </summary>
    public class ReqSchema<T>
    {
        public ReqSchema(T query)
        {
            this.query = query;
        }

        public T query { get; set; }
    }
}
