/*
 * Carries an authentication outcome: a status, an error message that defaults to null, and a
 * latest version string that starts empty.
 */
namespace SymeRio.Models.Action;

public class AuthResult
{
    public string LatestVersion { get; set; } = String.Empty;
    public AuthResult(AuthStatus status, string errorMessage = null)
    {
        this.Status = status;
        this.ErrorMessage = errorMessage;
    }

    public AuthStatus Status { get; set; }
    public string ErrorMessage { get; set; }
};
