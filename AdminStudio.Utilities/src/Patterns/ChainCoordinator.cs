/*
 * Runs handlers in the order they were added until one returns the stop value.
 */
using System;
using System.Collections.Generic;

namespace AdminStudio.Utilities.Patterns
{
    public class ChainCoordinator<TestItemType, ReturnType> where TestItemType : class
    {
        protected List<BaseHandler<TestItemType, ReturnType>> _handlers = new List<BaseHandler<TestItemType, ReturnType>>();

        public virtual void AddHandler(BaseHandler<TestItemType, ReturnType> handler)
        {
            this._handlers.Add(handler);
        }

        /// <summary>
        /// Returns the first result equal to value, otherwise the last handler's result, and
        /// default with no handlers. Example: with bool results and value false, it stops at the
        /// first handler returning false. A null result for a reference ReturnType makes Equals
        /// throw.
        /// </summary>
        public virtual ReturnType Evaluate(TestItemType actionItem, ReturnType value = default(ReturnType))
        {
            ReturnType rValue = default(ReturnType);

            foreach (BaseHandler<TestItemType, ReturnType> handler in this._handlers)
            {
                rValue = handler.EvaluateActionItem(actionItem);
                if (rValue.Equals(value))
                {
                    break;
                }
            }

            return rValue;
        }
    }
}
