/*
 * An annotation marked with MeansImplicitUseAttribute that may carry a free-text comment; the
 * parameterless constructor leaves Comment unset.
 */
using System;

namespace Ozeki.Common
{
    [MeansImplicitUseAttribute]
    public sealed class PublicAPIAttribute : Attribute
    {
        public PublicAPIAttribute()
        { }

        public PublicAPIAttribute([NotNull] string comment)
        {
            this.Comment = comment;
        }

        [NotNull]
        public string Comment { get; private set; }
    }
}
