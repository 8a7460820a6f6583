using System.Web.Mvc;

namespace TrainingManager.Controllers.TrainingManager
{
    /// <summary>
    /// The training manager's training records controller; this application serves none of its actions.
    /// </summary>
    public class TrainingRecordsController : Controller
    {
    }
}
