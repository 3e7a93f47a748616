/// <summary>
/// A value table indexed by an int, with interpolation between entries.
/// </summary>
public interface Formula<T>
{
	T eval(int val);
	float lerp(int v1, int v2, float p);
	void SetValues(T[] tableValues);
	void AddValue(T value);
	int NumValues { get; }
}
