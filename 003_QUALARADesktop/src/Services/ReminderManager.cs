using QUALARA.Core.Interfaces;

namespace QUALARA.Desktop.Services
{
    public partial class ReminderManager : IReminderManager
    {
    }
}
