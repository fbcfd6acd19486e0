/*
 * Defines the handler contract that ChainCoordinator calls, plus a variant that keeps a
 * constructor-supplied value in _data for subclasses to read.
 */
namespace AdminStudio.Utilities.Patterns
{
    public abstract class BaseHandler<TestItemType, ReturnType> where TestItemType : class
    {
        public abstract ReturnType EvaluateActionItem(TestItemType item);
    }

    public abstract class BaseHandler2<TestItemType, TestDataType, ReturnType> : BaseHandler<TestItemType, ReturnType> where TestItemType : class
    {
        protected TestDataType _data;

        public BaseHandler2(TestDataType data)
        {
            _data = data;
        }
    }
}
