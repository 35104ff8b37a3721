using System.Drawing;

public static class ImageResources
{
	public static Icon MainIcon => Icon.FromHandle(Blank().GetHicon());

	public static Bitmap AddWhere => Blank();

	public static Bitmap ClearSelection => Blank();

	public static Bitmap Copy => Blank();

	public static Bitmap Dark => Blank();

	public static Bitmap Exit => Blank();

	public static Bitmap File => Blank();

	public static Bitmap Folder => Blank();

	public static Bitmap Help => Blank();

	public static Bitmap Key_grey_16 => Blank();

	public static Bitmap License => Blank();

	public static Bitmap Light => Blank();

	public static Bitmap Open => Blank();

	public static Bitmap Paste => Blank();

	public static Bitmap Refresh => Blank();

	public static Bitmap Save => Blank();

	public static Bitmap Search => Blank();

	public static Bitmap Settings => Blank();

	public static Bitmap key_16 => Blank();

	public static Bitmap nvl => Blank();

	public static Bitmap nvm => Blank();

	public static Bitmap nvp => Blank();

	public static Bitmap nwg => Blank();

	public static Bitmap nwh => Blank();

	public static Bitmap nwi => Blank();

	public static Bitmap nwj => Blank();

	public static Bitmap nwl => Blank();

	public static Bitmap nwm => Blank();

	public static Bitmap nwt => Blank();

	public static Bitmap nwu => Blank();

	public static Bitmap nww => Blank();

	public static Bitmap nwx => Blank();

	public static Bitmap nwz => Blank();

	public static Bitmap nxa => Blank();

	public static Bitmap nxb => Blank();

	public static Bitmap nxc => Blank();

	public static Bitmap nxe => Blank();

	public static Bitmap nxf => Blank();

	public static Bitmap nxg => Blank();

	public static Bitmap nxh => Blank();

	public static Bitmap nxj => Blank();

	public static Bitmap nxl => Blank();

	public static Bitmap nxm => Blank();

	public static Bitmap nxn => Blank();

	public static Bitmap nxo => Blank();

	public static Bitmap nxq => Blank();

	public static Bitmap nxr => Blank();

	public static Bitmap nxv => Blank();

	public static Bitmap nxw => Blank();

	public static Bitmap nxx => Blank();

	public static Bitmap nxy => Blank();

	public static Bitmap nxz => Blank();

	public static Bitmap nya => Blank();

	public static Bitmap nyb => Blank();

	public static Bitmap nyc => Blank();

	public static Bitmap nyd => Blank();

	public static Bitmap nye => Blank();

	public static Bitmap nyh => Blank();

	public static Bitmap nyk => Blank();

	public static Bitmap nyl => Blank();

	public static Bitmap nym => Blank();

	public static Bitmap nyu => Blank();

	public static Bitmap nyw => Blank();

	public static Bitmap nzc => Blank();

	public static Bitmap nzd => Blank();

	public static Bitmap nzg => Blank();

	public static Bitmap nzh => Blank();

	public static Bitmap nzm => Blank();

	public static Bitmap nzo => Blank();

	public static Bitmap nzp => Blank();

	public static Bitmap nzr => Blank();

	public static Bitmap nzs => Blank();

	public static Bitmap nzt => Blank();

	public static Bitmap nzv => Blank();

	public static Bitmap nzw => Blank();

	public static Bitmap nzx => Blank();

	public static Bitmap nzz => Blank();

	public static Bitmap oaa => Blank();

	public static Bitmap oab => Blank();

	public static Bitmap oac => Blank();

	public static Bitmap oad => Blank();

	public static Bitmap shield_16 => Blank();

	public static Bitmap shield_bot => Blank();

	private static Bitmap Blank() => new Bitmap(16, 16);
}
