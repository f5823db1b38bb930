namespace Footprints.Payload.REST
{
    //Always try to sync the getter and the int have the same name
    //Sorted the same as the binaryOperator enum order
    public enum ConditionBinaryOperator
    {
        /// <summary>
        /// Numbering starts at 1, so a default 0 matches no operator.
        /// </summary>
        Equal = 1,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual
    }
}
