/*
 * Flag set of web permissions; All combines both bits and has the value 3.
 */
namespace Ixdalin.MosquittoAdmin.ConfigurationInterface;

[Flags]
public enum WebAuthorizations
{
    None = 0,
    ViewUsers = 1,
    EditUsers = 2,
    ViewAll = ViewUsers,
    EditAll = EditUsers,
    All = ViewAll | EditAll,
}
