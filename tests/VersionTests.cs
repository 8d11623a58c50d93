using Xunit;

public class VersionTests
{
	[Fact]
	public void IntVersionCarriesAndComparesByIndex()
	{
		var v = new IntVersionEx("1.99.99");
		v.Add();
		Assert.Equal("2.0.0", v.ToStringVersion());
		Assert.Equal("0.0.0", new IntVersionEx("1.2").ToStringVersion());
		var older = new IntVersionEx("2.0.5");
		Assert.Equal(0, v.Campare(older, 2));
		Assert.True(v.Campare(older) < 0);

		var s = new StringVersionEx("1.2.150");
		s.VersionAdd();
		Assert.Equal("1.3.51", s.version);
	}
}
