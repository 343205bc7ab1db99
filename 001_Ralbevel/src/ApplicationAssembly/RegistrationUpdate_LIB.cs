// Imported by EMRegistrationDialog.Facade.cs; nothing of it is used.
namespace RegistrationUpdate_LIB
{
}
