using System.Globalization;
using JalraRa;

/// <summary>Each test starts with no variables, English culture and English texts, and leaves the same.</summary>
public abstract class TestBase : IDisposable
{
    protected TestBase() { StVariables.Clear(); SetCulture("en-US"); }

    public virtual void Dispose() { StVariables.Clear(); SetCulture("en-US"); }

    protected static void SetCulture(string culture, string ui = "en-US")
    {
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        CultureInfo.CurrentUICulture = new CultureInfo(ui);
        StLng.Load();
    }

    /// <summary>JSON written with ' for ".</summary>
    protected static string J(string s) => s.Replace('\'', '"');

    /// <summary>A definition file with one category holding the rows.</summary>
    protected static string Cat(params string[] rows) =>
        J("{'categories':[{'name':'c','rows':[" + string.Join(",", rows) + "]}]}");

    protected static void Load(params string[] rows) => StVariables.Load(Cat(rows), "test.json");

    /// <summary>Loads rows and returns the variable named v.</summary>
    protected static StVariable Def(params string[] rows)
    {
        Load(rows);
        return StVariables.All["v"];
    }

    /// <summary>A variable of the type with nothing else defined.</summary>
    protected static StVariable Var(string type) => Def("{'name':'v','type':'" + type + "'}");

    /// <summary>The error's text as the user sees it.</summary>
    protected static string Message(Action a) => StLng.Get(Assert.Throws<StVariableException>(a));
}
