// Imported by EMRegistrationDialog.7.xaml.cs; nothing of it is used.
namespace RegistrationUpdate_LIB
{
}
