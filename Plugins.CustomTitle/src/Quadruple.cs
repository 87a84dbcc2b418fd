/// <summary>
/// Immutable four-value tuple with value equality. Equals compares each element with its type's
/// default equality comparer, GetHashCode combines the element hashes in order, and ToString fills
/// a format string from StringTable with the four elements' text.
/// </summary>
internal sealed class Quadruple<T0, T1, T2, T3>
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 first;
  
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 second;
  
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T2 third;
  
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T3 fourth;

	public T0 First => first;

	public T1 Second => second;

	public T2 Third => third;

	public T3 Fourth => fourth;

	[global::System.Diagnostics.DebuggerHidden]
    public Quadruple(T0 first, T1 second, T2 third, T3 fourth)
    {
        this.first = first;
        this.second = second;
        this.third = third;
        this.fourth = fourth;
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override bool Equals(object? obj)
    {
        // The as cast turns null, other types and Quadruples with different type arguments into
        // null, which the check below rejects.
        Quadruple<T0, T1, T2, T3>? other = obj as Quadruple<T0, T1, T2, T3>;
        if (object.ReferenceEquals(this, other))
        {
            return true;
        }
        // The checks short-circuit, so comparison stops at the first unequal element, in order
        // from first to fourth.
        return other != null
            && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first)
            && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second)
            && global::System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.third, other.third)
            && global::System.Collections.Generic.EqualityComparer<T3>.Default.Equals(this.fourth, other.fourth);
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // With seed s = GetInt(5), multiplier m = GetInt(3) and element hashes h1 to h4, the
        // result is (((s·m + h1)·m + h2)·m + h3)·m + h4. Each element's position therefore affects
        // the hash, so reordering equal values usually changes it.
        return (((((((ConstantPool.GetInt(5) * ConstantPool.GetInt(3)) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first))
            * ConstantPool.GetInt(3)) + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second))
            * ConstantPool.GetInt(3)) + global::System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this.third))
            * ConstantPool.GetInt(3)) + global::System.Collections.Generic.EqualityComparer<T3>.Default.GetHashCode(this.fourth);
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        string format = StringTable.LookupString(15680);
        object?[] values = new object?[4];
        // A null element leaves a null entry in the array, which string.Format renders as empty
        // text instead of throwing.
        values[0] = this.first?.ToString();
        values[1] = this.second?.ToString();
        values[2] = this.third?.ToString();
        values[3] = this.fourth?.ToString();
        // The elements are already strings here, so the format items see their ToString text, not
        // the original values.
        return string.Format(null, format, values);
    }
}
