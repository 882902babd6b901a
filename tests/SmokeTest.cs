using Xunit;
public class SmokeTest { [Fact] public void Works() { Assert.Equal(-1, new DORTEVIK.Engr.Attributes.DLLAttribute("x").PluginID); } }
