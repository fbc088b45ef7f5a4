/*
 * Declares three enums whose members take default integer values starting at zero.
 */
namespace ElroTro.Services;

public enum SortMode
{
    Explorer,
    Name,
    Modified,
    Created,
    Size,
    Type
}

public enum StripMode
{
    All,
    PersonalOnly
}

public enum UploadKind
{
    Folder,
    WebDav,
    Ftps,
    Sftp
}
