using System;
using System.Collections.Generic;

namespace BelraRo.Interfaces
{
    /// <summary>
    /// Insights service.
    /// </summary>
    public interface IInsightsService
    {
        /// <summary>
        /// Reports the exception.
        /// </summary>
        /// <param name="exception">Exception.</param>
        /// <param name="data">Data.</param>
        void ReportException(Exception exception, IDictionary<string, string> data = null);
    }
}
