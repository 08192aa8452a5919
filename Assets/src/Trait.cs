/// <summary>
/// Declares an empty class with no fields, members or behaviour.
/// </summary>
public class Trait {

}
