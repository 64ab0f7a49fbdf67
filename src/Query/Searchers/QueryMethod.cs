namespace FrameSDK.Query.Searchers
{
    /// <summary>
    /// How a condition compares its field with its value. Clients send the number, so the order
    /// is part of the wire format.
    /// </summary>
    public enum QueryMethod
    {
        Equal,
        NotEqual,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual,
        /// <summary>
        /// '*' marks the wildcards; without one it is Equal.
        /// </summary>
        Like,
        /// <summary>
        /// The value is a comma-separated list or an array.
        /// </summary>
        In,
        /// <summary>
        /// The value is an array that holds the field's value.
        /// </summary>
        StdIn,
        /// <summary>
        /// The whole day of the value.
        /// </summary>
        DateBlock,
        Contains,
        StartsWith,
        EndsWith,
        DateTimeLessThanOrEqual,
    }
}
