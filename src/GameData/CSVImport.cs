/// <summary>
/// A row type for CSVImporter: FromCSV reads the importer's current row.
/// </summary>
public interface CSVImport
{
	void FromCSV(CSVImporter importer);
}

/// <summary>
/// Reads cells by index only: the first row is consumed as the header row and no type row is
/// skipped.
/// </summary>
public class SimpleImporter : CSVImporter
{
	public SimpleImporter(string data) : base(data, false, false)
	{
	}
}

/// <summary>
/// A table row with an id in column 0 and an optional "icon" column.
/// </summary>
public class BaseItemWithIcon : CSVImport
{
	public string id;
	public string icon;
	public string icon_small;

	public BaseItemWithIcon()
	{
	}

	public virtual void FromCSV(CSVImporter importer)
	{
		id = importer.GetString(0);
		icon = importer.TryGetString("icon");
	}
}

/// <summary>
/// A shop category; type is the item type it lists (INSTANT, VISUAL or COLLECT).
/// </summary>
public class Category : BaseItemWithIcon
{
	public string type;

	public override void FromCSV(CSVImporter importer)
	{
		base.FromCSV(importer);
		type = importer.TryGetString("type");
	}
}

public class Nation : BaseItemWithIcon
{
}
