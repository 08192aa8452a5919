/// <summary>
/// Adds editing of the tail of an ascending integer list; the step buttons are hidden whenever
/// exactly one value remains, since stepping would change nothing.
/// </summary>
public class CircleListComponentInt : CircleListComponent<int>
{
    public void AddToEnd()
    {
        int currBiggest = this.Items.ElementAt(this.Items.Count - 1);
        this.Items.Add(currBiggest + 1);
        this.IncrementButton.SetActive(this.Items.Count != 1);
        this.DecrementButton.SetActive(this.Items.Count != 1);
    }

    public void RemoveFromEnd()
    {
        this.Items.RemoveAt(this.Items.Count - 1);
        this.IncrementButton.SetActive(this.Items.Count != 1);
        this.DecrementButton.SetActive(this.Items.Count != 1);
    }

    public void RemoveHigherThanCurrent()
    {
        // Trims from the end until the current value is last; e.g. values 1 to 5 with current 3
        // leave 1, 2, 3.
        while (this.Items.ElementAt(this.Items.Count - 1) != this.Items.Current())
        {
            this.Items.RemoveAt(this.Items.Count - 1);
        }
    }

    public void AddUpToMax(int max)
    {
        // Does nothing if the last value is already at or above max.
        while (this.Items.ElementAt(this.Items.Count - 1) < max)
        {
            this.Items.Add(this.Items.ElementAt(this.Items.Count - 1) + 1);
        }
    }
}
