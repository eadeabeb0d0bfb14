/*
 * Two game lengths, with underlying values 28 for Normal and 10 for Short.
 */
namespace MiniBridge.Core.Model
{
    public enum GameLength
    {
		Normal = 28,
		Short = 10
	}
}
