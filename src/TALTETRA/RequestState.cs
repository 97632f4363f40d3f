/*
 * Bundles a query with its completion callback and a counter.
 */
using System;

namespace TALTETRA
{
    public struct RequestState
    {
        public Query query;
        public Action<Request.ResponseStatus, string> callback;
        public int counter;
    }
}
