/*
 * Wraps one alert type as a button item. FromModel copies the icon, colours, title, id and E911
 * fields from the model and asks the service whether the type is a main alert. RaiseAlert raises
 * the alert by the item's Id. The icon falls back to an empty string when button settings or the
 * icon are missing, while the colours stay null.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.ViewModels.Base;

namespace QUALARA.Core.ViewModels
{
    public class AlertItemViewModel
    {
        public AlertItemViewModel(IAlertService alertService)
        {
            AlertService = alertService;
            RaiseAlert = new Command(async () =>
            {
                // Id is read when the command runs, not at construction, so the value set by
                // FromModel's object initializer is the one used; the second argument is always 0
                // here.
                await AlertService.RaiseAlert(Id, 0);
            });
        }

        public IAlertService AlertService { get; }
        public string Icon { get; set; }
        public string BackgroundColor { get; set; }
        public string TextColor { get; set; }
        public string Title { get; set; }
        public int Id { get; set; }
        public bool IsMain { get; set; }
        public bool CallsE911 { get; set; }
        public E911AlertBehavior E911AlertBehavior { get; set; }

        public static AlertItemViewModel FromModel(AlertType model, IAlertService alertService)
        {
            return new AlertItemViewModel(alertService)
            {
                Icon = model.ButtonSettings?.Icon?.Icon ?? string.Empty,
                BackgroundColor = model.ButtonSettings?.BackgroundColor,
                IsMain = alertService.IsMain(model),
                TextColor = model.ButtonSettings?.TextColor,
                Title = model.Name,
                CallsE911 = model.CallsE911,
                E911AlertBehavior = model.E911AlertBehavior,
                Id = model.Id
            };
        }

        public Command RaiseAlert { get; }
    }
}
