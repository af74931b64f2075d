using System.Collections.Generic;

namespace Evvoto.Mobile.Core.Models
{
    public enum Severity
    {
        Info
    }

    public class AppCenterLogModel
    {
        public AppCenterLogModel(Severity severity, string message)
        {
            Severity = severity;
            Message = message;
        }

        public Severity Severity { get; }
        public string Message { get; }
    }
}

namespace Evvoto.Mobile.Core.Models.Api
{
    /// <summary>Opening hours of a site, as "HH:mm".</summary>
    public class ApiSiteTime
    {
        public string startTime { get; set; }
        public string endTime { get; set; }
    }

    /// <summary>One category of a menu file with its products.</summary>
    public class ApiMenu
    {
        public string description { get; set; }
        public List<ApiMenuProduct> products { get; set; }
    }

    public class ApiMenuProduct
    {
        public string description { get; set; }
        public decimal price { get; set; }
        public string imageUrl { get; set; }
    }
}

namespace Evvoto.Mobile.Core.Interactions
{
    public enum InteractionType
    {
        Message,
        Alert,
        Confirm
    }

    /// <summary>What a view model asks the user; the view answers true or false.</summary>
    public class InteractionRequest
    {
        public InteractionType InteractionType { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Ok { get; set; }
        public string Cancel { get; set; }
    }
}
