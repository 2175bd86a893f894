/*
 * Lets a caller hand a form one object's id, its metadata-value pairs and its highlight,
 * optionally bringing the form forward.
 */
using System.Collections.Generic;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Services;
using Shared.Classes;

namespace MelnoNo.WebViewer
{
    public interface ISetSelectionForm
    {
        void SetSelection(Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, HighlightingService.Highlight> triple, bool bBringToFront);
    }
}
