/// <summary>
/// Immutable pair of two values that compares by value. Equals checks both elements with their
/// default equality comparers, and GetHashCode folds both element hashes in order, so pairs built
/// from equal elements hash alike and can serve as dictionary keys.
/// </summary>
internal sealed class Pair<T0, T1>
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 first;
  
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 second;

	public T0 First => first;

	public T1 Second => second;

	[global::System.Diagnostics.DebuggerHidden]
    public Pair(T0 first, T1 second)
    {
        this.first = first;
        this.second = second;
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override bool Equals(object? obj)
    {
        // The as cast gives null for null or any other type, including a Pair with different type
        // arguments, so those compare unequal.
        Pair<T0, T1>? other = obj as Pair<T0, T1>;
        if (object.ReferenceEquals(this, other))
        {
            return true;
        }
        return other != null
            && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first)
            && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second);
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // The seed is ConstantPool.GetInt(2) times the multiplier GetInt(3). The first hash is
        // added, the total is multiplied again and the second hash is added, so swapping the
        // elements usually changes the result.
        return ((ConstantPool.GetInt(2) * ConstantPool.GetInt(3)) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * ConstantPool.GetInt(3)
            + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        string format = StringTable.LookupString(15853);
        object?[] values = new object?[2];
        values[0] = this.first?.ToString();
        values[1] = this.second?.ToString();
        return string.Format(null, format, values);
    }
}
