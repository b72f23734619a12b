using System;
using System.Collections.Generic;
using System.Data;
using ReflectionStudio.Core.Utility;

namespace WPFExcelReport
{
    /// <summary>
    /// The base of the reports: the report's data (dsSource) and the Excel agent that writes it.
    /// </summary>
    public class BaseReport
    {
        public DataSet dsSource;
        public ExcelAgent exAgent;

        public BaseReport()
        {
        }

        public BaseReport(Dictionary<string, Object> dicParamater)
        {
        }

        /// <summary>
        /// The last length characters of value.
        /// </summary>
        public string Right(string value, int length)
        {
            return value.Substring(value.Length - length);
        }
    }
}
