/*
 * Groups detection method objects under one connector operator. The constructor starts with an
 * empty list and IsGroup false, so DetectionMethods is not null unless it is reassigned.
 */
using System;
using System.Collections.Generic;

namespace AdminStudio.Utilities
{
    public class DetectionMethodGroupHelper
    {
        public ConnectorOperator ConnectorOperator { get; set; }

        public List<Object> DetectionMethods { get; set; }

        public Boolean IsGroup { get; set; }

        public DetectionMethodGroupHelper()
        {
            DetectionMethods = new List<Object>();
            this.IsGroup = false;
        }
    }
}
